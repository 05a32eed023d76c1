using Telbevex.Base;
using Telbevex.Base.Exporting;
using Telbevex.Desktop.ActivityDetails.ActivityData;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Interop;
using Telbevex.UI.Core.ActivityDetails.Data;
using Telbevex.WpfInterop;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using PdfSharp.Xps;
using PaginatedDataSection_VM = Telbevex.UI.Core.ActivityDetails.Data.PaginatedDataSection_VM;
using SpreadsheetPdfRules = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules;

namespace Telbevex.Desktop.Exporting.Pagination;

public class PaginatedPage : List<FrameworkElement>
{
    // true when this page gets an overlay painted on top of its contents.
    public bool RequiresOverlay { get; set; }
}

public class PaginatedSection
{
    /// <summary>
    /// Splits the children of the unpaginated panel into pages. Each page starts with a fresh
    /// paginated header, and the children are removed from the panel.
    /// </summary>
    public static List<PaginatedPage> ContextIdleCall_PaginateTheseControls(
        StackPanel     original_unpaginated_sp,
        BaseDocument_VM    doc_vm,
        BaseExporter       exporter,

        double  paginatedHeaderHeight_in_mm,

        bool    requiresOverlay
    ){

        // This process USUALLY involves distributing contiguous content into pages until the contents
        // fills some predefined rect.
        // There are also customized ways to do this, which is signalled through the identifier string:
        // foundElem.Tag
        // Customized pagination is performed if that string is found to contain certain substrings.
        double  pageWidth_in_dip_TimesScale 
                =  doc_vm.PageWidth_in_dip  -  doc_vm.Margins_in_dip * 2;

        // With scaling on, the available width is multiplied by Scale_of_dip_to_mm, and heights in
        // pass 1 are divided by the same factor.
        if (doc_vm.ScaleContents)
        {
            pageWidth_in_dip_TimesScale *= doc_vm.Scale_of_dip_to_mm;
        }

        // Ensure initial DesiredSize values from unpaginated content are correct!
        original_unpaginated_sp.Measure(new Size(pageWidth_in_dip_TimesScale, double.PositiveInfinity));


        // Pass 1:
        // This is where customized pagination behaviors are surveyed.
        // No inspection of overflow is actually performed in this pass.
        List<PaginatedPage>             pages   = [];

        List<FrameworkElement>          med_heights_FE  = [];
        List<double>                    med_heights_val
                                        = new();

        original_unpaginated_sp.UpdateLayout();
        foreach (FrameworkElement         child in original_unpaginated_sp.Children)
        {
            var height = BaseExporter.DipToMm(child.DesiredSize.Height);
            
            if (doc_vm.ScaleContents)
            {
                height /= doc_vm.Scale_of_dip_to_mm;
            }

            if (child.Tag is not null && child.Tag is string)
            {
                // The panel's measured height is ignored and replaced with a fixed 400 dip
                // converted to mm, so one page slot is reserved whatever its real size.
                if ( ((string)child.Tag).Contains("dad Connections Panel") )
                {
                    // dad panels grow exponentially and are infeasible to inspect.
                    // Just set a constant height and move on without inspecting them.
                    height = BaseExporter.DipToMm( 400 );

                    if (doc_vm.ScaleContents)
                    {
                        height /= doc_vm.Scale_of_dip_to_mm;
                    }
                }
                else if (     ((string)child.Tag).Contains("Data Section")   )
                {
                    // Data sections can sometimes be expanding vertically to the height of the window
                    //   if they have image_wide TextBoxes that aren't necessary.
                    // The listed bad behavior tends to resolve when DataSectionControl is remeasured.
                    UIElement dsc
                        = (DataSectionControl) child;

                    // It may also need to happen twice before the size settles.
                    // ...So we'll invalidate it an extra time.
                    dsc.UpdateLayout();
                    // Forces a fresh measure at the page width so the height taken from
                    // DesiredSize reflects that width.
                    dsc.InvalidateMeasure();
                    dsc.Measure(new Size(pageWidth_in_dip_TimesScale, double.PositiveInfinity));

                    // Pumps the dispatcher at Background priority so pending layout work runs
                    // before moving on.
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, () => {});

                    height = BaseExporter.DipToMm(dsc.DesiredSize.Height);

                    if (doc_vm.ScaleContents)
                    {
                        height /= doc_vm.Scale_of_dip_to_mm;
                    }

                    // The cast throws if the DataContext is not a PaginatedDataSection_VM, which
                    // stops pagination here.
                    _ = (PaginatedDataSection_VM)child.DataContext;
                }
            }
            // Both lists grow together, so an index returned by Paginate refers to the same child
            // in each.
            med_heights_FE.Add(item: child);
            med_heights_val.Add( item: height );
        }


        // Pass 2:
        // The process of distributing contents onto pages is 'let the content fill the page then try to jam it ALL completely into the next page'.
        // Not all of the contents are atomic at the page level, (which is why customized sizing was defined in Pass 1)...
        // ..But checking overflow is simple at this level, and avoids needing to account for PageContent rendering in the preview Page visual.
        foreach (List<int> pg in SpreadsheetPdfRules.Paginate(med_heights_val, doc_vm.PageHeight_in_mm, doc_vm.Margins_in_mm, paginatedHeaderHeight_in_mm + PdfExportRules.SignOffReservePaperMm(doc_vm.ExportOptions.IncludeSignOffStrip)))
        {
            PaginatedPage           page            = new();

                                    page.RequiresOverlay
                                    = requiresOverlay;

            pages.Add(item: page);

            // instead of getting it from exporter.GetPaginatedHeader(),
            // ...you could alternatively get it from original_unpaginated_sp.Children[0].
            // ...However, this method makes it so the paginated header startup no longer needs to run synchronously.
            
            page.Add(
                item:       exporter.GetPaginatedHeader()
            );

            // Each index selects a child in its original order, so content keeps its sequence
            // across pages.
            foreach (int childIndex in pg)
            {
                page.Add(
                    item:       med_heights_FE[index: childIndex]);
                    
                // "the PaginatedPage has possession of the child".
            }
        }


        // Pass 3:

        // The original content has been split into parts (PaginatedPages).
        // Remove the content from the original_unpaginated_sp.
        // (...This is a destructive operation upon the unpaginated dats)
        // (...This is okay though, because the data is copied to a clone just before export, so nothing is lost to the Browse View.)
        foreach (var page in pages)
        {
            // A child has to leave its old parent panel before it can be added to a page panel at
            // compile time, because WPF allows only one visual parent.
            foreach (var child in page)
            {
                original_unpaginated_sp.Children.Remove(child);
            }
        }

        return pages;
    }


    /// <summary>
    /// scaleThis is not used; whether a Viewbox wraps the page depends only on ScaleContents.
    /// </summary>
    static void AddPage(
        BaseDocument_VM    doc_vm,
        FixedDocument       fixedDoc,
        UIElement           visual
                            ,
        bool                scaleThis
    ){

        PageContent         pageContent     = new();

        FixedPage           fixedPage       = new();
                            fixedPage.Height
                            = doc_vm.PageHeight_in_dip;

                            fixedPage.Width
                            = doc_vm.PageWidth_in_dip;


        // The Viewbox fits the whole page frame into the page height with uniform stretch, so the
        // scaled content keeps its aspect ratio.
        if (doc_vm.ScaleContents)
        {
            Viewbox         viewBox         = new();
                            viewBox.Height
                            = doc_vm.PageHeight_in_dip;

                            viewBox.Stretch
                            = Stretch.Uniform;

                            viewBox.Child
                            = visual;

            FixedPage.SetLeft(element:  viewBox, length: 0);
            FixedPage.SetTop(element:   viewBox, length: 0);


            fixedPage.Children.Add(
                element:    viewBox
            );
        }
        else
        {
            FixedPage.SetLeft(           element: visual, length: 0);
            FixedPage.SetTop (           element: visual, length: 0);


            fixedPage.Children.Add(
                element:    visual
            );
        }

        (pageContent as  IAddChild).AddChild(
            value:      fixedPage
        );


        fixedDoc.Pages.Add(          pageContent     );
    }

    /// <summary>
    /// Page numbers run from 1 to pages.Count. Each page goes into a grid frame and the whole
    /// document is written out as XPS and then PDF.
    /// </summary>
    public static void CompilePagesAndPDF(
        BaseDocument_VM        doc_vm,

        string              outputDir,
        BaseExporter        exporter,

        List<PaginatedPage> pages,
        string              shortFilenameNoExtension,

        bool                openFileUponCreation,
        bool                includePageNumbers
    ){

        int     counter     = 1;
        int     counter_max = pages.Count;

        FixedDocument fixedDoc  = new();

        foreach (var page in pages)
        {
            StackPanel      sp                  = new();

            // This chunk adds leftright, topbottom page margins in all contents.
            double          margin_in_mm        =   doc_vm.Margins_in_dip
                                                *   doc_vm.Scale_of_dip_to_mm;
                            
                            sp.Margin           =   new(
                                                        margin_in_mm
                                                    );

            double          curHeight           =   0;

            foreach (FrameworkElement  child in page)
            {
                curHeight       +=   child.DesiredSize.Height;

                sp.Children.Add(element: child);
            }


            Grid            output              =   BaseExporter.GetGridFrameForPage(
                                                        doc_vm, counter, counter_max, includePageNumbers
                                                    );

            // The content is inserted at index 0 so the frame's own children draw above it.
            output.Children.Insert(
                index:      0,
                element:    sp
            );

            if (page.RequiresOverlay)
            {
                // Added after the content row so the overlay paints on top of
                // the page's contents.
                output.Children.Add(
                    exporter.GetOverlay()
                );
            }

            // Lays out the frame before it goes into the FixedPage so its sizes are set when the
            // page is serialized.
            output.UpdateLayout();
            
            AddPage(
                doc_vm:
                    doc_vm,
                fixedDoc:
                    fixedDoc,
                visual:
                    output,
                scaleThis:
                    true
                );
            

            // We're done with the key frames (PaginatedPages), so we need to reset for the next page.
            counter             +=  1;
        }


        ExportDocumentObjectToFile(
            outputDir,
            fixedDoc,
            shortFilenameNoExtension,
            openFileUponCreation);
    }


    static void ExportDocumentObjectToFile(
        string          outputDir,
        FixedDocument   fixedDoc,
        string          shortFilenameNoExtension,
        bool            openFileUponCreation
    ){

        try
        {

            string      fileNamePDF         = $@"{outputDir}\{shortFilenameNoExtension}.pdf";

            string      fileNameXPS         = $@"{outputDir}\{shortFilenameNoExtension}.xps";

            
            // File.Delete does nothing when the file is missing; it throws when the file is
            // locked, for example a PDF still open in a viewer, and that error is reported below.
            File.Delete(fileNamePDF);
            File.Delete(fileNameXPS);


            XpsDocument doc  = new(fileNameXPS, FileAccess.Write);
            
            XpsDocumentWriter            dw  = XpsDocument.CreateXpsDocumentWriter(doc);
                                        (dw as System.Windows.Documents.Serialization.SerializerWriter)
                                        .Write(fixedDoc.DocumentPaginator);

            // The XPS package is closed before conversion so it is complete on disk when the
            // converter reads it.
            doc.Close();


            // I used to have converter combinations that could print native XPS files,
            // but then they wouldn't have an assigned logo or image_icon to them.

            XpsConverter.Convert(
                fileNameXPS,
                fileNamePDF, 0);


            // The artifacts created here don't currently need a code path to Deletion, so they accumulate the more you export.

            if (openFileUponCreation)
                Telbevex.Desktop.AppWorkflows.FileOperations.OpenFileOnWindows(fileNamePDF);
        }
        catch (System.Exception ex)
        {
            // Every failure shows up under the "File Access Denied" title, whatever the actual
            // exception was.
            Display.Notify( "File Access Denied",   ex.Message, Display2.Category.Error);
        }
    }
}
