using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Exporting;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ZXing;                    // BarcodeFormat
using ZXing.Common;             // BitMatrix
using ZXing.QrCode;             // QRCodeWriter
using Path = System.Windows.Shapes.Path;
namespace Telbevex.Desktop.Exporting.Exporters
{
    public abstract class BaseExporter
    {
        protected BaseDocument_VM doc_vm;
        protected Grid gridEntire;

        protected const int PageHeaderMargin = 20;
        // Sign-off strip paints above the page content
        private const int SignOffStripZIndex = 100;
        /// <summary>
        /// Gets the paginated header for this particular exporter. All PDF reports will have a page header, with per-page footer added dynamically.
        /// </summary>
        /// <returns></returns>
        public abstract Grid GetPaginatedHeader();

        /// <summary>
        /// This method allows exporters to take advantage of whatever is used for the Result window's screen overlay (ex. lock, archive, draft, custom)
        /// </summary>
        public abstract FrameworkElement GetOverlay();

        /*========================
         * Shared methods
         *========================*/

        // These conversions forward to the shared implementations in the toolbox.
        public static double MmToDip(double millimetres) => SpreadsheetPdfRules.MmToDip(millimetres);
        public static double DipToMm(double dip) => SpreadsheetPdfRules.DipToMm(dip);

        public BaseExporter(BaseDocument_VM doc_vm)
        {
            this.doc_vm = doc_vm;
        }

        /// <summary>
        /// This method builds the page footer content - logo, date, page number (passed in), plus (for activity reports)
        /// a QR code of the report's source activity link when link is non-empty.
        ///
        /// The default qr* arguments render no QR. When a link is given, the QR (if qrSide is positive) sits at the left
        /// edge of the footer, with the "Generated" date and the link caption stacked to its right.
        /// </summary>
        public static UniformGrid GetFooter(int pageNum, int pageTotal, bool includePageNumbers, string link = null, double qrSide = 0, double qrTopGap = 0)
        {
            // Build a footer that includes the logo, footer date, and some page numbers

            UniformGrid tempGrid = new UniformGrid();
            // Three equal columns: date or QR block on the left, page number in the centre, logo
            // on the right, filled in that order.
            tempGrid.Columns = 3;
            tempGrid.Rows = 1;
            tempGrid.VerticalAlignment = VerticalAlignment.Top;

            // import the Telbevex logo
            Assembly assembly = Assembly.GetExecutingAssembly();
            BitmapImage logoSource = new BitmapImage();

            using (Stream ms = assembly.GetManifestResourceStream("Telbevex.Desktop.Images.Logo_White_Long_200_Grayscale.png"))
            {
                logoSource.BeginInit();
                logoSource.StreamSource = ms;
                logoSource.CacheOption = BitmapCacheOption.OnLoad;
                // OnLoad reads the whole image while the resource stream is still open; without it
                // the bitmap would decode lazily from a stream the using block has already
                // disposed.
                logoSource.EndInit();
            }

            TextBlock footerDate = new TextBlock
            {
                FontSize = 10,
                Foreground = System.Windows.Media.Brushes.DarkGray,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Text = "Generated: " + DateTime.Now.ToString()
            };

            if (string.IsNullOrEmpty(link))
            {
                // No deep-link - lay the date out as a plain standalone cell
                tempGrid.Children.Add(footerDate);
            }
            else
            {
                // QR on the far left with the "Generated" date and the link caption below it stacked to its right
                StackPanel qrRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };

                // A zero or negative side leaves the QR out, but the date and link caption are
                // still laid out in the first cell.
                if (qrSide > 0)
                {
                    Path qrPath = GetQrCode(link, qrSide);

                    // Gap above the QR, and twice that gap between the QR and the text column to its right
                    qrPath.Margin = new Thickness(0, qrTopGap, qrTopGap * 2, 0);
                    qrRow.Children.Add(qrPath);
                }

                StackPanel qrInfo = new StackPanel
                {
                    Orientation = Orientation.Vertical,   // NOT Horizontal - the column must stack its two blocks
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Children =
                    {
                        footerDate,        // generated date on top
                        new TextBlock      // link caption below the date
                        {
                            FontSize = 10,
                            Foreground = System.Windows.Media.Brushes.DarkGray,
                            Margin = new Thickness(0, 2, 0, 0),
                            Text = PdfExportRules.ActivityLinkCaption(link, qrSide > 0),
                            Tag = "Footer Link"
                        }
                    }
                };
                qrRow.Children.Add(qrInfo);

                tempGrid.Children.Add(qrRow);
            }

            // |=*Page numbers=*|\\
            string pageNumInfo = "Page " + pageNum.ToString() + " of " + pageTotal.ToString();
            // Two spaces keep the middle cell non-empty, so the logo stays in the third column.
            if (!includePageNumbers) pageNumInfo = "  ";

            TextBlock pageNumberText = new TextBlock
            {
                FontSize = 10,
                Foreground = System.Windows.Media.Brushes.DarkGray,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Text = pageNumInfo
            };
            tempGrid.Children.Add(pageNumberText);

            Image logoImage = new Image
            {
                Source = logoSource,
                Stretch = Stretch.Uniform,
                Width = 130,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            tempGrid.Children.Add(logoImage);

            // return the resulting footer element for further use

            return tempGrid;
        }

        /// <summary>
        /// Renders a scannable QR code as a square WPF vector Path of the given side length (device-independent
        /// pixels / WPF units). Each run of dark modules in a row becomes one rectangle in a single geometry,
        /// which is then scaled to the requested side.
        /// </summary>
        public static Path GetQrCode(string text, double side)
        {
            // A one-module quiet zone keeps the code compact within the footer. Level M error
            // correction can recover roughly 15% damaged modules.
            Dictionary<ZXing.EncodeHintType, object> hints = new Dictionary<ZXing.EncodeHintType, object>
            {
                [ZXing.EncodeHintType.MARGIN] = 1,
                [ZXing.EncodeHintType.ERROR_CORRECTION] = ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
            };

            // Width and height of 0 ask for the natural module count, with the one-module quiet
            // zone from the MARGIN hint included, so the geometry below works in module units and
            // is scaled afterwards.
            BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0, hints);

            // one rectangle per horizontal run of dark modules
            StreamGeometry geo = new StreamGeometry { FillRule = FillRule.Nonzero };
            using (StreamGeometryContext ctx = geo.Open())
            {
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width;)
                    {
                        // Light modules only advance x; the inner loop moves x itself so each dark
                        // run is consumed once and the outer loop never steps past it.
                        if (!matrix[x, y]) { x++; continue; }

                        int start = x;
                        while (x < matrix.Width && matrix[x, y]) x++;

                        // Each run becomes a closed, filled rectangle from (start, y) to (x, y +
                        // 1). For a row whose modules 3 to 5 are dark this gives one 3×1 rectangle
                        // rather than three squares, which keeps the path small and leaves no
                        // hairline seams between adjacent modules.
                        ctx.BeginFigure(new Point(start, y), true, true);
                        ctx.PolyLineTo(new[]
                        {
                            new Point(x, y),
                            new Point(x, y + 1),
                            new Point(start, y + 1),
                        }, false, false);
                    }
            }

            // scale the module matrix to the requested vector side length
            double scale = side / Math.Max(matrix.Width, matrix.Height);
            // The scale is applied as a geometry transform so module edges stay exact vectors. For
            // a 29-module matrix and a 58 DIP side, scale is 2, so each module is 2×2 DIP.
            geo.Transform = new ScaleTransform(scale, scale);
            // Frozen geometry cannot be changed afterwards and can be shared with the rendering
            // thread.
            geo.Freeze();

            Path path = new Path
            {
                Data = geo,
                Fill = System.Windows.Media.Brushes.Black,
                Stretch = Stretch.None,
                Width = side,
                Height = side,
                VerticalAlignment = VerticalAlignment.Top,
                Tag = "Footer QR"
            };

            return path;
        }

        public static Border GetSignOffStrip(double height)
        {
            // One cell per sign-off label, separated by fixed gaps. The lines sit at the bottom of the
            // sign-off band so the signers have the whole strip above to write in
            const double gap = 24;                 // DIP between cells
            IReadOnlyList<string> cells = PdfExportRules.SignOffLabels;

            Grid strip = new Grid();
            for (int i = 0; i < cells.Count; i++)
            {
                // Labels go in even columns and fixed gap columns in odd ones, so label i lands in
                // column i * 2. With three labels the columns are 2*, 24, 2*, 24, 1*.
                if (i > 0) strip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) });
                // The last cell is half as wide as the others (weight 1 vs 2)
                double weight = i == cells.Count - 1 ? 1 : 2;
                strip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(weight, GridUnitType.Star) });

                StackPanel cell = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
                cell.Children.Add(new Border { Height = 1, Background = System.Windows.Media.Brushes.DarkGray });
                cell.Children.Add(new TextBlock
                {
                    FontSize = 10,
                    Foreground = System.Windows.Media.Brushes.DarkGray,
                    Margin = new Thickness(0, 3, 0, 0),
                    Text = cells[i]
                });

                // This must match the column layout above, where each gap column comes before
                // every label after the first.
                Grid.SetColumn(cell, i * 2);
                strip.Children.Add(cell);
            }

            Border band = new Border
            {
                Height = height,
                VerticalAlignment = VerticalAlignment.Top,
                Background = System.Windows.Media.Brushes.White,
                // Ruled top border separates the band from the content above it
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                BorderThickness = new Thickness(0, 1, 0, 0),
                // Bottom breathing room so the lines don't sit flush against the band's bottom edge
                Padding = new Thickness(12, 0, 12, 6),
                Child = strip,
                Tag = "Sign-off Strip"
            };
            // Keeps the white strip above page content with z-index 1 and watermarks with 0, but
            // below the page border at 101.
            Panel.SetZIndex(band, SignOffStripZIndex);

            return band;
        }

        /// <summary>
        /// Creates a new Grid object for every individual page in the document.
        /// When we send the Grid back to the calling logic, we set the child element to this grid, resize it, add a footer, and call AddPage.
        /// -doc_vm is the data context for the result we're exporting.
        /// -pageNum and pageTotal are used to dynamically place page numbers in the page footer
        /// -this is called whether the user is scaling or not - we just need to know how much space we have to work with
        /// </summary>
        /// <param name="doc_vm"></param>
        /// <param name="pageNum"></param>
        /// <param name="pageTotal"></param>
        /// <returns></returns>
        public static Grid GetGridFrameForPage(BaseDocument_VM doc_vm, int pageNum, int pageTotal, bool includePageNumbers)
        {
            Grid pageGrid = new Grid();

            /* Keep track of any type of scaling. */
            double height = doc_vm.PageHeight_in_dip;
            double width = doc_vm.PageWidth_in_dip;
            double margin_in_dip = doc_vm.Margins_in_dip;

            if (doc_vm.ScaleContents)
            {
                // apply the dip-to-mm dimension scaling
                height = height * doc_vm.Scale_of_dip_to_mm;
                width = width * doc_vm.Scale_of_dip_to_mm;
                margin_in_dip = doc_vm.Margins_in_dip * doc_vm.Scale_of_dip_to_mm;
            }

            try
            {
                /* Setup the height and width properties of our page */
                pageGrid.Height = height;
                pageGrid.Width = width;

                // Add the page border

                Rectangle pageBorder = new Rectangle
                {
                    Margin = new Thickness(margin_in_dip),
                    Stroke = System.Windows.Media.Brushes.DarkGray,
                };
                // This must stay above the sign-off strip's z-index of 100 so the border still
                // draws over the strip's white background.
                Grid.SetZIndex(pageBorder, 101); // z-index is set to 101 because the headers and tables are set to 1, watermarks are 0

                pageGrid.Children.Add(pageBorder);

                // Add the footer.
                // 1mm in dip (scaled along with the page when scaling), used to size the footer QR and its gap
                double mmInDip = MmToDip(1) * (doc_vm.ScaleContents ? doc_vm.Scale_of_dip_to_mm : 1);
                // The QR side is derived from the margin in mm, so it scales with the page in the
                // same way as margin_in_dip.
                double footerQrSide = PdfExportRules.FooterQrSideMm(doc_vm.Margins_in_mm) * mmInDip;
                double footerQrTopGap = 1 * mmInDip;
                UniformGrid pageFooter = GetFooter(pageNum, pageTotal, includePageNumbers, doc_vm.FooterLink, footerQrSide, footerQrTopGap);
                // The top margin puts the footer just below the bottom page margin, so it occupies
                // the bottom margin band rather than the content area.
                pageFooter.Margin = new Thickness(margin_in_dip, (height - margin_in_dip), margin_in_dip, 0);   // This is to space the footer, properly

                pageGrid.Children.Add(pageFooter);

                // Add the sign-off strip, with its bottom edge on the bottom page margin
                if (doc_vm.ExportOptions.IncludeSignOffStrip)
                {
                    // the stored height is page-scaled: convert it back when the contents are not scaled
                    double bandHeight = doc_vm.ExportOptions.SignOffStrip_scaled_height_in_dip;
                    // When contents are not scaled, the page dimensions stay in unscaled DIP, so
                    // the stored height is divided by the same factor that scaled the page to
                    // match them.
                    if (!doc_vm.ScaleContents) bandHeight /= doc_vm.Scale_of_dip_to_mm;

                    Border signOffStrip = GetSignOffStrip(bandHeight);
                    // The top margin is chosen so the strip's bottom edge lands exactly on the
                    // bottom page margin, directly above the footer.
                    signOffStrip.Margin = new Thickness(margin_in_dip, height - margin_in_dip - bandHeight, margin_in_dip, 0);

                    pageGrid.Children.Add(signOffStrip);
                }
            }
            catch (Exception exception)
            {
                // Failures are reported and the grid is still returned; a page may then lack its
                // size, border or footer, depending on where the exception occurred.
                Display.Notify("Error", exception.Message, Display2.Category.Error);
            }

            // return 
            return pageGrid;
        }

        /// <summary>
        /// We give AddPage a completed and fully formatted FixedDocument (which is the final product of the export engine results) and add it to our temp FixedDocument
        /// -fixedDoc is the document we are adding the page to - we get this from calling logic everytime we create a new page
        /// -visual is the datagrid we created a temp var for called "newGrid"
        /// -at this point in our engine, "visual" is the result of everything calling logic has manipulated it to be - paper size calculations, pagination, formatting, scaling, etc.
        /// and it is exactly what we need to create the page for the final PDF and DOC document.
        /// </summary>
        /// <param name="fixedDoc"></param>
        /// <param name="visual"></param>
        public void AddPage(FixedDocument fixedDoc, UIElement visual)
        {
            // Add visual to fixedDoc 
            PageContent pageContent = new PageContent();
            FixedPage page = new FixedPage();
            // The page size always comes from the mm dimensions and is never scaled; the visual is
            // placed at the top-left corner of the page.
            page.Height = MmToDip(doc_vm.PageHeight_in_mm);
            page.Width = MmToDip(doc_vm.PageWidth_in_mm);

            FixedPage.SetLeft(visual, 0);
            FixedPage.SetTop(visual, 0);

            page.Children.Add(visual);

            ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
            fixedDoc.Pages.Add(pageContent);
        }
    }
}
