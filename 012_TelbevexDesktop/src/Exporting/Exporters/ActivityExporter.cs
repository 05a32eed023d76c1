using Telbevex.Base.Exporting;
using Telbevex.Base.JsonMapping.PdfMerge;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ActivityDetails.ActivityData;
using Telbevex.Desktop.ActivityDetails.ActivityHistory;
using Telbevex.Desktop.ActivityDetails.ActivityStatus;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting.Pagination;
using Telbevex.Desktop.Interop;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.Desktop.WorldUiInterop.Connections;
using Telbevex.Desktop.WorldUiInterop.Relationships;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails.External;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PaginatedDataSections_VM = Telbevex.UI.Core.ActivityDetails.Data.PaginatedDataSections_VM;

namespace Telbevex.Desktop.Exporting.Exporters
{
    /// <summary>
    /// Writes the Activity Details PDF of one activity: a page header on every page, then the
    /// status, data sections, history and linked-item panels that the options tick, paginated and
    /// converted through XPS. The activity's attached PDFs and images (and the linked item's files)
    /// are then merged after the pages, with the extra leading and trailing PDFs when each activity
    /// gets its own file, into "&lt;name&gt;_final.pdf" in the output folder.
    /// </summary>
    public class ActivityExporter : BaseExporter
    {
        readonly BaseExportOptions_VM options;

        public ActivityExporter(BaseExportOptions_VM options) : base(null)
        {
            this.options = options;
        }

        ActivityDocumentForExport_VM Afe => (ActivityDocumentForExport_VM)doc_vm;

        /// <summary>
        /// The activity header: logo, report title, client/asset/project and the linked item.
        /// </summary>
        public override Grid GetPaginatedHeader()
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, PageHeaderMargin) };
            grid.Children.Add(new PageHeaderView { DataContext = doc_vm });
            return grid;
        }

        /// <summary>
        /// Activity pages carry no screen overlay; the pages are paginated without one.
        /// </summary>
        public override FrameworkElement GetOverlay() => new Grid();

        /// <summary>
        /// Exports one loaded activity and returns the full path of its final PDF, or null when it
        /// failed (the failure is shown).
        /// </summary>
        public async Task<string> ExportToPDF(ActivityDocumentForExport_VM afe, BaseExportOptions_VM eo)
        {
            doc_vm = afe;
            var detailOptions = eo as ActivityDetailsExportOptions_VM;
            // Options without content choices (the preview) print the status and data only.
            ActivityPdfContent content = detailOptions?.Content() ?? new ActivityPdfContent { Status = true, Data = true };
            string dir = eo.OutputDirectory;
            Directory.CreateDirectory(dir);

            if (detailOptions != null && detailOptions.IncludeActivityLink)
                afe.FooterLink = PdfExportRules.ActivityLink(GeneralContext.proj.id, afe.ai.id);

            try
            {
                var filesToMerge = await GetFilesToMerge(afe, content, detailOptions?.CopyFilesToOutputDirectory == true ? dir : null);

                bool drawPages = PdfExportRules.DrawsActivityPages(content, filesToMerge.Count);
                if (drawPages)
                {
                    var sp = new StackPanel();

                    var status_and_data = new DataRowsAndActivityStatus_VM(Tools.AE, Tools.Telbevex, CoreServices.Files, CoreServices.Session, CoreServices.Dialogs, CoreServices.Notifications, CoreServices.Navigator, CoreServices.Settings);
                    await status_and_data.Init_1_Status(afe.afl);
                    status_and_data.PrepareForPublish(true);
                    if (content.Status)
                        sp.Children.Add(new StatusControl { DataContext = status_and_data.status_vm, Tag = "Status" });

                    if (content.Data)
                    {
                        await status_and_data.Init_2_Data(false, false, detailOptions?.IncludeLastEditInfo);
                        AddDataSections(sp, status_and_data.sections_vm);
                    }

                    if (content.History)
                    {
                        var history = new UserDrivenEventHistoryListView { Tag = "History" };
                        await history.InitAsync(afe.ai, false);
                        sp.Children.Add(history);
                    }

                    await AddLinkedItemPanels(sp, afe, content);

                    CompilePages(sp, afe.shortFilenameNoExtension, dir, false, eo.IncludePageNumbers == true);
                }

                var merge = new PdfMergeAction
                {
                    OriginalFilename = drawPages ? afe.shortFilenameNoExtension + ".pdf" : null,
                    FinalFileName = afe.shortFilenameNoExtension + "_final.pdf",
                    WorkingDirectory = dir,
                    ShortFilenameNoExtension = afe.shortFilenameNoExtension,
                    LeadingFileList = new List<PdfMergeFile>(),
                    InputFileList = filesToMerge
                };
                // The chosen extra pages go round each activity only when each gets its own file;
                // a merge into one file adds them once, round the whole.
                if (PdfExportRules.ExtraPagesPerActivity(eo.MassiveMergeTicked))
                {
                    merge.LeadingFileList.AddRange(eo.LeadingPdfFiles());
                    merge.InputFileList.AddRange(eo.TrailingPdfFiles());
                }
                await MergePdfs.Go(merge);

                string final = Path.Combine(dir, merge.FinalFileName);
                // The pages-only file is an intermediate once the final file is written.
                if (drawPages && File.Exists(final))
                    File.Delete(Path.Combine(dir, merge.OriginalFilename));

                if (eo.OpenFileAfterExport && !eo.MassiveMergeTicked)
                    FileOperations.OpenFileOnWindows(final);

                return final;
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error exporting '{afe.ai?.D}' to PDF. " + ex.Message, Display2.Category.Error);
                return null;
            }
        }

        /// <summary>
        /// The ruleset preview: pages from the given (unsaved) status and sections, written to the
        /// preview's folder and opened, with nothing to merge.
        /// </summary>
        public void ExportPreviewToPDF(ActivityDocumentForExport_VM afe, StatusViewModel status_vm, PaginatedDataSections_VM sections_vm)
        {
            doc_vm = afe;
            try
            {
                Directory.CreateDirectory(options.OutputDirectory);
                status_vm.PrepareForPublish(true);

                var sp = new StackPanel();
                sp.Children.Add(new StatusControl { DataContext = status_vm, Tag = "Status" });
                AddDataSections(sp, sections_vm);

                CompilePages(sp, afe.shortFilenameNoExtension, options.OutputDirectory, options.OpenFileAfterExport, options.IncludePageNumbers == true);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Error exporting the preview to PDF. " + ex.Message, Display2.Category.Error);
            }
        }

        static void AddDataSections(StackPanel sp, PaginatedDataSections_VM sections_vm)
        {
            if (sections_vm == null) return;
            foreach (var section in sections_vm.SectionsAfterStep1Split.Where(s => !s.ExcludeFromPdf))
                sp.Children.Add(new DataSectionControl { DataContext = section, Tag = "Data Section" });
        }

        /// <summary>
        /// The linked (dad) item's data, connections and relationships, each when ticked and the
        /// activity has a linked item.
        /// </summary>
        static async Task AddLinkedItemPanels(StackPanel sp, ActivityDocumentForExport_VM afe, ActivityPdfContent content)
        {
            var sow = afe.afl.DadWrapper;
            if (sow == null) return;

            if (content.LinkedData)
            {
                var data = new WorldDataPanel { Tag = "World Data" };
                data.Init(sow.Obj, sow);
                data.SetIsPresentation(true);
                sp.Children.Add(data);
            }

            if (content.LinkedConnections)
            {
                var diagrams = new Diagrams_VM(sow, false);
                if (diagrams.hasContent)
                    sp.Children.Add(new AllConnections { DataContext = diagrams, Tag = "dad Connections Panel" });
            }

            if (content.LinkedRelationships)
            {
                var rels = new Rels_VM(sow, 0);
                await rels.InitAsync(true);
                sp.Children.Add(new RelsControl { DataContext = rels, Tag = "Relationships" });
            }
        }

        /// <summary>
        /// The files that follow the activity pages: its attached PDFs and images, then the linked
        /// item's reference files, each kind when ticked. With copyTo set, each file is also copied
        /// there.
        /// </summary>
        static async Task<List<PdfMergeFile>> GetFilesToMerge(ActivityDocumentForExport_VM afe, ActivityPdfContent content, string copyTo)
        {
            var files = new List<PdfMergeFile>();

            bool pdfs = content.PdfAttachments || content.EmbeddedPdfAttachments;
            if (pdfs || content.ImageAttachments)
            {
                foreach (var bf in await Tools.AE.GetBlobsForActivitiesAsync(new List<int> { afe.ai.id }))
                {
                    if (!(bf.IsPdf() && pdfs) && !(bf.IsImage() && content.ImageAttachments))
                        continue;
                    string path = await FileOperations.LoadFileContents_AE_TryCache(bf, false);
                    files.Add(new PdfMergeFile(path) { DisplayName = bf.GetOriginalName() });
                }
            }

            if ((content.LinkedPdfs || content.LinkedImages) && afe.afl.DadWrapper?.RefFiles != null)
            {
                foreach (var xo in afe.afl.DadWrapper.RefFiles)
                {
                    await CoreServices.Files.LoadExternalFileAsync(xo, false);
                    string path = await CoreServices.Attachments.FromExternalFile(xo).GetFilename();
                    var file = new PdfMergeFile(path) { DisplayName = xo.D };
                    if ((file.IsPdf() && content.LinkedPdfs) || (file.IsImage() && content.LinkedImages))
                        files.Add(file);
                }
            }

            if (copyTo != null)
                foreach (var f in files)
                    File.Copy(f.Filename, Path.Combine(copyTo, Path.GetFileName(f.Filename)), true);

            return files;
        }

        /// <summary>
        /// Paginates the panel's children under the activity header and writes
        /// "&lt;shortName&gt;.pdf" to dir. Runs at ContextIdle so pending layout is done first.
        /// </summary>
        void CompilePages(StackPanel sp, string shortName, string dir, bool open, bool includePageNumbers)
        {
            sp.Width = doc_vm.ExportOptions.Page_scaled_content_area_width_in_dip;

            // The header is measured as the pages show it, and given in unscaled millimetres.
            double width = doc_vm.PageWidth_in_dip - doc_vm.Margins_in_dip * 2;
            if (doc_vm.ScaleContents) width *= doc_vm.Scale_of_dip_to_mm;
            var header = GetPaginatedHeader();
            header.Measure(new Size(width, double.PositiveInfinity));
            double headerHeight_in_mm = DipToMm(header.DesiredSize.Height);
            if (doc_vm.ScaleContents) headerHeight_in_mm /= doc_vm.Scale_of_dip_to_mm;

            sp.Dispatcher.Invoke(() =>
            {
                var pages = PaginatedSection.ContextIdleCall_PaginateTheseControls(sp, doc_vm, this, headerHeight_in_mm, false);
                PaginatedSection.CompilePagesAndPDF(doc_vm, dir, this, pages, shortName, open, includePageNumbers);
            }, DispatcherPriority.ContextIdle);
        }
    }
}
