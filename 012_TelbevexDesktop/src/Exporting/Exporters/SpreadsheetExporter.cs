/*
 * Builds a PDF export of a spreadsheet grid from WPF elements: an optional cover page, optional
 * attribute legend pages, optional chart pages and the spreadsheet rows, each page topped by a
 * header and drawn over a column-line overlay. ExportToPDF chooses the pivot-tree path or the flat
 * path, and each path assembles a list of PaginatedPage. PaginatedSection.CompilePagesAndPDF then
 * renders that list on the dispatcher, and the result may be merged with attachment images and
 * extra PDFs before it is moved to the output directory. The fields currentHeaderCaption and
 * includeSpreadsheetRowInHeader are read by GetPaginatedHeader when each header is built, so
 * callers set them just before asking for a header and put them back afterwards. Rows are put into
 * publish mode while pages are built, and ExportToPDF's finally block takes every row out of it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting.Pagination;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.Desktop.BindableMVVMGrid;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Dashboard.Insights;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Data;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using Telbevex.Base.JsonMapping.PdfMerge;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.ComponentModel;
using System.Windows.Automation;
using Telbevex.UI.Core;

namespace Telbevex.Desktop.Exporting.Exporters
{
    public class SpreadsheetExporter : BaseExporter
    {
        /// <summary>
        /// Supplies ColDefs, Bands and SectionRules, which the header, the overlay and the legend
        /// all read, so all three use the same column order.
        /// </summary>
        EditorGrid_VM grid_vm;
        EditorGrid ss;

        /// <summary>
        /// Right-hand caption of every page header. GetPaginatedHeader copies it when the header is
        /// built, so the value must be set before each page's header is created.
        /// </summary>
        string currentHeaderCaption;
        /// <summary>
        /// When true, GetPaginatedHeader adds the column header row under the caption line. Chart
        /// and legend pages turn it off and row pages turn it on; several methods save and restore
        /// it around their work.
        /// </summary>
        bool includeSpreadsheetRowInHeader;
        // tags the header band border within an exported page, so the
        // column-boundary overlay can skip the lines that pass through it
        const string BandTag = "sheet-band";

        // Legend type sizes, in device independent points. 
        // dictate the size of fonts on the legend page.
        const double LegendHeadingFontSize = 22;
        const double LegendGroupFontSize = 15;
        const double LegendNameFontSize = 16;
        /// <summary>
        /// BlockLineHeight fixes the distance between lines, so each wrapped line of a name adds
        /// exactly this many dip to an entry's height.
        /// </summary>
        const double LegendNameLineHeight = 22;
        const double LegendDescriptionFontSize = 14;
        const double LegendDescriptionLineHeight = 20;

        // Slack taken off the page height when counting how many legend
        // entries fit on one page.
        const double LegendSafetyDip = 8;

        /// <summary>
        /// The left and right values are reused by the group labels and the heading. They are also
        /// subtracted from the line width when characters per line are estimated, so changing them
        /// moves the layout and that estimate together.
        /// </summary>
        static readonly Thickness LegendRowPadding = new Thickness(16, 6, 16, 6);

        /// <summary>
        /// The cast throws InvalidCastException if the grid's DataContext is not an EditorGrid_VM,
        /// so the exporter cannot be built for other grids.
        /// </summary>
        public SpreadsheetExporter(SpreadsheetDocumentForExport_VM sfe) : base(sfe)
        {
            SpreadsheetDocumentForExport_VM SFE = sfe;
            ss = SFE.ExportOptions_Spreadsheet.ss;
            grid_vm = (EditorGrid_VM)ss.DataContext;
        }
        

        /// <summary>
        /// Builds a grid the size of the page minus both margins. A centred block sits inside it:
        /// logo in row 0, the asset - project line in row 1 and four title lines in row 2, with an
        /// optional cover image and cover text added as further rows.
        /// </summary>
        Grid GetCoverPage()
        {
            var sd_vm = (SpreadsheetDocumentForExport_VM)doc_vm;

            // For example, a page 1123 dip high with 40 dip margins gives a grid 1043 dip high.
            var beautifulGrid = new Grid()
            {
                Height= doc_vm.PageHeight_in_dip - doc_vm.Margins_in_dip* 2,
                Width = doc_vm.PageWidth_in_dip - doc_vm.Margins_in_dip * 2
            };
            var centred_grid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // These three auto rows hold the logo, the caption line and the titles. The optional
            // extras append their own rows after them.
            centred_grid.RowDefinitions.Add(new RowDefinition() { Height= GridLength.Auto });
            centred_grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            centred_grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var img = new Image()
            {
                Source = sd_vm.imgLogoSrc,
                Width = 600,
                MaxWidth = 600,
                MaxHeight = 600,
                Margin = new Thickness(20)
            };
            // No row is set for the logo, so it sits in row 0.
            centred_grid.Children.Add(img);

            var l1 = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Content = doc_vm.asset + " - " + doc_vm.project,
                FontSize = 40,
                Margin = new Thickness(0, 50, 0, 50),
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray
            };
            Grid.SetRow(l1, 1);
            centred_grid.Children.Add(l1);

            var stack = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 50, 0, 50)
            };

            stack.Children.Add
                (new Label() { HorizontalAlignment = HorizontalAlignment.Center, 
                    Content = sd_vm.ExportOptions_Spreadsheet.Title1, FontSize = 56, FontWeight = FontWeights.Bold });
            stack.Children.Add
                (new Label() { HorizontalAlignment = HorizontalAlignment.Center,
                    Content = sd_vm.ExportOptions_Spreadsheet.Title2, FontSize = 40, FontWeight = FontWeights.SemiBold });
            stack.Children.Add
                (new Label() { HorizontalAlignment = HorizontalAlignment.Center,
                    Content = sd_vm.ExportOptions_Spreadsheet.Title3, FontSize = 40 });
            stack.Children.Add
                (new Label() { HorizontalAlignment = HorizontalAlignment.Center,
                    Content = sd_vm.ExportOptions_Spreadsheet.Title4, FontSize = 40 });    

            // The titles share one stack in row 2, so together they count as a single row of the
            // centred grid.
            Grid.SetRow(stack, 2);
            centred_grid.Children.Add(stack);

            // Optional extras at the bottom of the cover: a user-chosen image
            // and a paragraph of text. Each appears only when supplied.
            var eo = ((SpreadsheetDocumentForExport_VM)doc_vm).ExportOptions_Spreadsheet;
            bool hasCoverImage = eo.CoverImage != null;
            bool hasCoverText = !string.IsNullOrWhiteSpace(eo.CoverText);

            // Each extra appends a row and places itself at Count - 1, the row just added. When
            // both are present the image comes before the text.
            if (hasCoverImage)
            {
                centred_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var coverImage = new Image()
                {
                    Source = eo.CoverImage,
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly,
                    MaxWidth = beautifulGrid.Width * 0.8,
                    MaxHeight = beautifulGrid.Height * 0.35,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, LegendDescriptionLineHeight, 0, LegendDescriptionLineHeight)
                };
                Grid.SetRow(coverImage, centred_grid.RowDefinitions.Count - 1);
                centred_grid.Children.Add(coverImage);
            }

            if (hasCoverText)
            {
                centred_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var coverText = new TextBlock()
                {
                    Text = eo.CoverText.Trim(),
                    FontSize = 32,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    MaxWidth = beautifulGrid.Width * 0.8,
                    Foreground = Brushes.Black,
                    Margin = new Thickness(0, LegendDescriptionLineHeight, 0, LegendDescriptionLineHeight)
                };
                Grid.SetRow(coverText, centred_grid.RowDefinitions.Count - 1);
                centred_grid.Children.Add(coverText);
            }

            // The Viewbox scales the whole block down uniformly when the extras make it taller or
            // wider than the page area. Without extras the block is added unscaled.
            if (hasCoverImage || hasCoverText)
            {
                // shrink the taller block so it still fits on the page
                beautifulGrid.Children.Add(new Viewbox
                {
                    Child = centred_grid,
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly
                });
            }
            else
                beautifulGrid.Children.Add(centred_grid);

            return beautifulGrid;
               
        }


        /// <summary>
        /// Builds a new header on every call, so each page gets its own element; a WPF element can
        /// have only one parent. Both captions sit in row 0, one aligned left and one right. Their
        /// -30 top margin lifts them above the grid's top edge. Row 1 holds the column header only
        /// when includeSpreadsheetRowInHeader is true at call time.
        /// </summary>
        public override Grid GetPaginatedHeader()
        {
            var beautifulGrid = new Grid();
            beautifulGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            beautifulGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var pl = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = doc_vm.client + " - " + doc_vm.asset + " - " + doc_vm.project,
                FontSize = 18,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray,
                Margin = new Thickness(0, -30, 0, 0)
            };

            beautifulGrid.Children.Add(pl);

            var cl = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Content = currentHeaderCaption,
                FontSize = 18,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray,
                Margin = new Thickness(0, -30, 0, 0)
            };

            beautifulGrid.Children.Add(cl);


            if (includeSpreadsheetRowInHeader)
            {
                var spreadsheetRow = GetSpreadsheetHeader(grid_vm);
                Grid.SetRow(spreadsheetRow, 1);
                beautifulGrid.Children.Add(spreadsheetRow);
            }

            return beautifulGrid;
        }

        /// <summary>
        /// Builds one column per entry of ColDefs. Each column's width is bound to that entry's
        /// Size, and each label's content is bound to its Caption, so the header follows later size
        /// changes. With bands there are two auto rows, bands in row 0 and labels in row 1. Section
        /// rules span every row.
        /// </summary>
        static Grid GetSpreadsheetHeader(EditorGrid_VM grid_vm)
        {
            // i is the column index and follows the order of ColDefs.
            int i = 0;

            // values.
            int numCols = grid_vm.ColDefs.Count;
            // rendered header.

            var style = Application.Current.FindResource("SpreadsheetHeaderStyle") as Style;

            var grid = new Grid();

            grid.ColumnDefinitions.Clear();
            grid.Children.Clear();

            // load the header.
            foreach (var cd in grid_vm.ColDefs)
            {
                // GetOverlay binds its columns in the same way, so the header's labels and the
                // overlay's lines line up column for column.
                var widthBinding = new Binding
                {
                    Path = new PropertyPath(nameof(RowCol_VM.Size)),
                    Source = cd
                };

                var def = new ColumnDefinition();
                BindingOperations.SetBinding(def, ColumnDefinition.WidthProperty, widthBinding);
                grid.ColumnDefinitions.Add(def);

                var label = new Label
                {
                    Style = style,
                    Tag = cd
                };

                var contentBinding = new Binding
                {
                    Path = new PropertyPath(nameof(RowCol_VM.Caption)),
                    Source = cd
                };

                BindingOperations.SetBinding(label, ContentControl.ContentProperty, contentBinding);
                grid.Children.Add(label);

                Grid.SetColumn(label, i);

                // banded headers take the lower half of the header; with no
                // bands the labels fill the whole header as before
                if (grid_vm.HasBands)
                    Grid.SetRow(label, 1);

                i++;
            }

            if (grid_vm.HasBands)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Each band starts at column m.Col and spans m.Span columns. For example, Col 2
                // with Span 3 covers columns 2, 3 and 4. Math.Max gives a zero or negative span a
                // single column.
                foreach (var m in grid_vm.Bands)
                {
                    var text = new TextBlock
                    {
                        Text = m.Label,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        TextWrapping = TextWrapping.Wrap,
                        MaxHeight = 32,
                        FontSize = 12,
                        FontWeight = FontWeights.SemiBold,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // SetResourceReference keeps the brush tied to the resource key, so a change
                    // to the resource is followed.
                    text.SetResourceReference(TextBlock.ForegroundProperty, "Text");

                    var band = new Border
                    {
                        BorderThickness = new Thickness(1, 0, 1, 1),
                        Margin = new Thickness(0, 0, 2, 0),
                        Padding = new Thickness(8, 2, 6, 2),
                        Child = text,
                        Tag = BandTag
                    };
                    band.SetResourceReference(Border.BackgroundProperty, "AccentSoft");
                    band.SetResourceReference(Border.BorderBrushProperty, "CardBorder");

                    grid.Children.Add(band);
                    Grid.SetRow(band, 0);
                    Grid.SetColumn(band, m.Col);
                    Grid.SetColumnSpan(band, Math.Max(1, m.Span));
                }
            }

            // Each rule is a 2-dip bar at the left edge of column m.Col, shifted 1 dip left so it
            // straddles the column boundary. Math.Max makes it span one row when no row
            // definitions exist.
            foreach (var m in grid_vm.SectionRules)
            {
                var rule = SectionRule();
                grid.Children.Add(rule);
                Grid.SetColumn(rule, m.Col);
                Grid.SetRowSpan(rule, Math.Max(1, grid.RowDefinitions.Count));
            }

            grid.Background = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#F4F4F4"));

            return grid;
        }

        // Bottom of the header icons strip (band borders), in coordinates of
        // the measured header. 0 when the grid has no bands.
        double BandRowBottom()
        {
            if (!grid_vm.HasBands)
                return 0;

            var regular = includeSpreadsheetRowInHeader;

            includeSpreadsheetRowInHeader = true; // band plus column row together
            var root = GetPaginatedHeader();
            includeSpreadsheetRowInHeader = regular;

            // measured on a throwaway copy, so the live header isn't touched
            root.Measure(new(Double.PositiveInfinity, Double.PositiveInfinity));
            root.Arrange(new(root.DesiredSize));

            var border = VisualTreeHelpers.FindVisualChildren<Border>(root)
                .FirstOrDefault(b => Equals(b.Tag, BandTag));

            return border == null
                ? 0
                : border.TransformToAncestor(root).Transform(new Point(0, border.ActualHeight)).Y;
        }

        /// <summary>
        /// Shared by the header and the overlay, so a section rule is drawn at the same spot on
        /// both.
        /// </summary>
        static Rectangle SectionRule()
        {
            var rule = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(-1, 0, 0, 0),
                Width = 2
            };
            rule.SetResourceReference(Shape.FillProperty, "TextFaint");
            return rule;
        }

        /// <summary>
        /// Returns a transparent page-sized grid whose columns are bound to the same sizes as the
        /// header. It draws a 1-dip light grey line at the right edge of every column and a section
        /// rule at every SectionRules column. Lines inside a band start below the band borders, so
        /// they do not cross the band labels.
        /// </summary>
        public override FrameworkElement GetOverlay()
        {
            // true when the column line runs through a band: band labels are
            // joined over the merged columns, so only the ends of the merge
            // carry a line of their own.
            bool InsideBand(int l) =>
                grid_vm.Bands.Any(m => l >= m.Col && l < m.Col + m.Span - 1);

            var beautifulGrid = new Grid();

            foreach (var cd in grid_vm.ColDefs)
            {
                var widthBinding = new Binding
                {
                    Path = new PropertyPath(nameof(RowCol_VM.Size)),
                    Source = cd
                };

                var def = new ColumnDefinition();
                BindingOperations.SetBinding(def, ColumnDefinition.WidthProperty, widthBinding);
                beautifulGrid.ColumnDefinitions.Add(def);
            }

            // no background.
            beautifulGrid.Background = null; 
            // Height and width use ExportOptions.Scale_of_dip_to_mm, while the margin below uses
            // doc_vm.Scale_of_dip_to_mm.
            beautifulGrid.Height = doc_vm.PageHeight_in_dip * doc_vm.ExportOptions.Scale_of_dip_to_mm;
            beautifulGrid.Width = doc_vm.PageWidth_in_dip * doc_vm.ExportOptions.Scale_of_dip_to_mm;
            beautifulGrid.Margin = new Thickness(doc_vm.Margins_in_dip * doc_vm.Scale_of_dip_to_mm);

            beautifulGrid.Children.Clear();

            //As column def definitions are to do with the appearance of the spreadsheet in the export, no if or where here required.
            int i = 0;

            // inside a band the column lines start at the bottom of the header
            // icons (band borders), measured on the rendered header.
            var labelRowBottom = BandRowBottom();

            foreach (var cd in grid_vm.ColDefs)
            {
                //Line
                var l = new Rectangle();
                // With no Height set, the rectangle stretches down the full grid. The right margin
                // of 1 keeps it just inside the column edge.
                l.HorizontalAlignment = HorizontalAlignment.Right;

                // start below the header icons; band ends carry their own line
                l.Margin = new Thickness(
                    0,
                    InsideBand(i) ? labelRowBottom : 0,
                    1,
                    0);

                l.Stroke = Brushes.LightGray;
                l.Width = 1;

                beautifulGrid.Children.Add(l);
                Grid.SetColumn(l, i);
                i++;
            }

            // and a rule where one job ends and the next begins
            foreach (var m in grid_vm.SectionRules)
            {
                var rule = SectionRule();
                beautifulGrid.Children.Add(rule);
                Grid.SetColumn(rule, m.Col);
            }

            return beautifulGrid;
        }

        /// <summary>
        /// Returns no pages unless IncludeAttributeLegend is true and ColDefs is not null. It
        /// groups the columns through SpreadsheetLegendRules, measures a header, the heading and a
        /// sample entry to work out how many rows fit on a page, estimates how many characters fit
        /// on a line, and then yields one page per chunk, each holding a header plus a legend card.
        /// </summary>
        async Task<List<PaginatedPage>> GetAttributeLegendPages()
        {
            var pages = new List<PaginatedPage>();

            var options = ((SpreadsheetDocumentForExport_VM)doc_vm).ExportOptions_Spreadsheet;
            // IncludeAttributeLegend is compared with true, so null counts as off.
            if (options.IncludeAttributeLegend != true || grid_vm?.ColDefs == null)
                return pages;

            // columns and headers are parallel lists, matched by their index in ColDefs.
            var columns = grid_vm.ColDefs.Select(cd => cd.qab).ToList();
            var headers = grid_vm.ColDefs.Select(cd => cd.Caption).ToList();

            var descriptions = await LoadLongDescriptions(columns);
            // A column with no loaded description gets null from GetValueOrDefault.
            var groups = SpreadsheetLegendRules.Build(
                columns, headers, qda => descriptions.GetValueOrDefault(qda.UniqueId));

            if (groups.Count == 0)
                return pages;

            var heading = SpreadsheetLegendRules.Heading(options.Title1);
            var width = options.Page_scaled_content_area_width_in_dip;
            var measureAt = new Size(width, Double.PositiveInfinity);

            // measured as a column, with the real page header on top of it,
            // together with the legend heading and a sample entry.
            var includeRow = includeSpreadsheetRowInHeader;
            includeSpreadsheetRowInHeader = false;
            try
            {
                var pageHeader = GetPaginatedHeader();
                pageHeader.Measure(measureAt);
                var legendHeading = LegendHeading(heading);
                legendHeading.Measure(measureAt);
                // An entry with a one-character name and description measures as one name line
                // plus one description line.
                var entry = LegendRowElement(new LegendRow(0, "X", "X"));
                entry.Measure(measureAt);

                // For example, 1000 dip of content with a 60 dip header leaves 1000 - 60 - 2 - 8 =
                // 930 dip.
                var height = options.Page_scaled_content_area_height_in_dip
                    - pageHeader.DesiredSize.Height
                    - 2 // the 1dip border is drawn to the card's own height
                    - LegendSafetyDip;
                var rowsPerPage = SpreadsheetLegendRules.RowsPerPage(
                    height, legendHeading.DesiredSize.Height, entry.DesiredSize.Height);

                // estimate how many characters of a description fit on one
                // line from the measured width of a sample sentence.
                var sample = "The quick brown fox jumps over the lazy dog 0123456789";
                var probe = LegendDescriptionText(sample);
                probe.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // The sample is 54 characters long. If it measures 378 dip wide, each character
                // averages 7 dip, and the extra 10% makes that 7.7. The larger width means fewer
                // characters per line are counted. The floor of 1 dip prevents a tiny or zero
                // width.
                var charWidth = Math.Max(1, probe.DesiredSize.Width / sample.Length) * 1.1;

                // measured the same way the rows render, so the two agree
                var lineWidth = width - 2 - LegendRowPadding.Left - LegendRowPadding.Right;
                int charsPerLine = Math.Max(1, (int)Math.Floor(lineWidth / charWidth));

                // Each chunk gets a new header, still built with the column row off because this
                // runs inside the try block.
                foreach (var page in SpreadsheetLegendRules.Paginate(
                    groups,
                    rowsPerPage,
                    row => SpreadsheetLegendRules.Slots(row, charsPerLine)))
                {
                    // The collection initializer calls Add for each element, so the header comes
                    // first and the card second.
                    pages.Add(new PaginatedPage
                    {
                        GetPaginatedHeader(),
                        LegendCard(heading, width, page)
                    });
                }
            }
            finally { includeSpreadsheetRowInHeader = includeRow; }

            return pages;
        }

        // Long descriptions of the data attribute columns, keyed by the
        // column's unique id; those not already at hand are read in one call.
        static async Task<Dictionary<int, string>> LoadLongDescriptions(IEnumerable<QueryAttributeBase> columns)
        {
            var result = new Dictionary<int, string>();
            var toRead = new Dictionary<int, DataAtt>();

            foreach (var qda in columns.OfType<QueryAttributeDataAtt>())
            {
                if (result.ContainsKey(qda.UniqueId) || toRead.ContainsKey(qda.UniqueId))
                    continue;

                var description = DataRowRules.LongDescription(qda.da);
                if (!string.IsNullOrWhiteSpace(description))
                    result[qda.UniqueId] = description;
                else
                    toRead[qda.UniqueId] = new DataAtt
                    {
                        id = qda.da.id, B = qda.da.B, C = qda.da.C, D = qda.da.D,
                        E = DataAtt.Category.ActivityTemplate
                    };
            }

            // This if guards the whole try block, so no call is made when nothing needs reading.
            if (toRead.Count > 0)
            try
            {
                await Tools.AE.GetSystemDataRecsManyAsync(toRead.Values.Cast<Obj>().ToList());

                foreach (var (id, da) in toRead)
                    result[id] = DataRowRules.LongDescription(da);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Attribute legend: long descriptions not read: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Stacks the heading and then, for each group, an optional label and its rows inside a
        /// fixed-width white card with a border. A group carried over from the previous page has "
        /// (continued)" added to its label.
        /// </summary>
        static Border LegendCard(string heading, double width, LegendPage page)
        {
            var panel = new StackPanel();
            panel.Children.Add(LegendHeading(heading));

            foreach (var group in page.Groups)
            {
                // A group with a null Label adds its rows with no label line.
                if (group.Label != null)
                    panel.Children.Add(new TextBlock
                    {
                        Text = group.Continued ? group.Label + " (continued)" : group.Label,
                        FontSize = LegendGroupFontSize,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = Brushes.DimGray,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(LegendRowPadding.Left, 10, LegendRowPadding.Right, 2)
                    });

                foreach (var r in group.Rows)
                    panel.Children.Add(LegendRowElement(r));
            }

            return new Border
            {
                Width = width,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderBrush = Brushes.DarkGray,
                BorderThickness = new Thickness(1),
                Background = Brushes.White,
                Child = panel
            };
        }

        /// <summary>
        /// The heading is upper-cased with the current culture, and a bottom border separates it
        /// from the entries.
        /// </summary>
        static Border LegendHeading(string heading)
        {
            return new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F4F4F4")),
                BorderBrush = Brushes.DarkGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(LegendRowPadding.Left, 12, LegendRowPadding.Right, 12),
                Child = new TextBlock
                {
                    Text = heading.ToUpper(CultureInfo.CurrentCulture),
                    FontSize = LegendHeadingFontSize,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.Black,
                    TextWrapping = TextWrapping.Wrap
                }
            };
        }

        /// <summary>
        /// Description must not be null, because its Length is read. An empty description leaves
        /// the entry as the name line alone.
        /// </summary>
        static Border LegendRowElement(LegendRow row)
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = row.Name.ToUpper(CultureInfo.CurrentCulture),
                FontSize = LegendNameFontSize,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.Black,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = LegendNameLineHeight,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight
            });
            if (row.Description.Length > 0)
                panel.Children.Add(LegendDescriptionText(row.Description));

            return new Border
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = LegendRowPadding,
                Child = panel
            };
        }

        /// <summary>
        /// Used both by the entries and by the width probe in GetAttributeLegendPages, so the
        /// estimate uses the same font size as the rendered text.
        /// </summary>
        static TextBlock LegendDescriptionText(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = LegendDescriptionFontSize,
                Foreground = Brushes.Gray,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = LegendDescriptionLineHeight,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight
            };
        }

        /// <summary>
        /// Renders one result's pie chart, and its bar chart when the result is not at final depth,
        /// to PNG files in the temp folder. It returns both paths, with the bar path null at final
        /// depth. The image height is the larger of 1000 and 200 + 34 per child. For example, 40
        /// children give 1560, so the pie is 700 × 1560. With 10 children the height stays 1000 for
        /// the pie, while the bar image uses the raw 540.
        /// </summary>
        static async Task<Tuple<string, string>> GenerateChartImageFiles(Composite_VM cvm, 
            CompositeResult_VM result_vm, BaseDocument_VM doc_vm)
        {
            double image_base_width = 1000d;
            double image_pie_height = 2000d;
            double image_bar_width = 1400d;
            double image_start_height = 200d;
            double image_stride_height = 34d;
            double image_font_height_px = 350;

            var charts = new CompositeSingleNodeStats();
            var pieAndBarInfo = new CompositeSingleNodeStats_VM
            {
                pn = result_vm.pn,
                caption = result_vm.HeaderCaption,
                isFinalLevel = result_vm.isFinalDepth
            };
            // Init fills the pie and bar controls from result_vm. The bar control's DataContext is
            // read afterwards.
            charts.Init(pieAndBarInfo, result_vm);

            double barChartHeight = image_base_width;
            HorizBar_VM barChartInfo = null;
            double rawImageBarChartHeight = 0;

            // barChartInfo is only checked for null later, as the marker that a bar image is
            // wanted.
            if (!result_vm.isFinalDepth)
            {
                barChartInfo = (HorizBar_VM)(charts.bar.DataContext);
                rawImageBarChartHeight = image_start_height
                        + result_vm.pn.Children.Count * image_stride_height;
                barChartHeight = rawImageBarChartHeight > barChartHeight
                    ? rawImageBarChartHeight
                    : barChartHeight;
            }

            System.Random rnd = new System.Random();
            // The same 7-digit number is used in both file names, so the pie and bar files of one
            // call share it.
            var imgGuid = $"{rnd.Next(1000000, 9999999)}";
            string bar = null;
            var pie = App.MyDocumentsTemp() + "\\pie_" + imgGuid + ".png";
            // 2000 × 0.35 gives a pie image 700 pixels wide.
            int iw = (int)(image_pie_height * 0.35);
            int ih = (int)barChartHeight;
            charts.pie.SaveToPngWithLegend(pie, iw, ih, (int)image_font_height_px);

            if (barChartInfo != null)
            {
                bar = App.MyDocumentsTemp() + "\\bar_" + imgGuid + ".png";
                int pw = (int)image_bar_width;
                int ph = (int)rawImageBarChartHeight;
                charts.bar.SaveToPng(bar, pw, ph);
            }

            return new Tuple<string, string>(pie, bar);
        }

        /// <summary>
        /// Builds the non-tree export. It adds the cover, then the legend, then bottom-level chart
        /// pages when the source is a pivot tree and charts are not switched off. Every row in
        /// ss.rowItemsPanel then goes into one stack, which is paginated under a header that
        /// includes the column row.
        /// </summary>
        async Task<List<PaginatedPage>> PreparePDF_ForParentWhereClause(Dispatcher dispatcher)
        {
            var pages = new List<PaginatedPage>();

            var ExportOptions_Spreadsheet = ((SpreadsheetDocumentForExport_VM)doc_vm).ExportOptions_Spreadsheet;

            if (ExportOptions_Spreadsheet.IsCoverPageChecked == true)
                pages.Add(new PaginatedPage()
                {
                    GetCoverPage()
                });

            pages.AddRange(await GetAttributeLegendPages());

            if (ExportOptions_Spreadsheet.DataSourceIsPivotTree == true)
            {
                // The check is != true, so null means charts are included on this path.
                if (ExportOptions_Spreadsheet.IsNoChartsChecked != true)
                    pages.AddRange(await GetBottomLevelChartPages(dispatcher));
            }

            var original_unpaginated_sp = new StackPanel
            {
                Margin = new Thickness(doc_vm.Margins_in_dip),
                Width = doc_vm.ExportOptions.Page_scaled_content_area_width_in_dip
            };

            foreach (ColumnarRow_VM row in ss.rowItemsPanel.Items)
            {
                // Each row view model is put into publish mode before it is wrapped in a new
                // ColumnarRow. ExportToPDF's finally block reverses this.
                await row.PrepareForPublish(true);
                var new_row = new ColumnarRow
                {
                    DataContext = row,
                };
                original_unpaginated_sp.Children.Add(new_row);
            }

            // Turned on before the header is measured, so the reserved height includes the column
            // row that the row pages carry.
            includeSpreadsheetRowInHeader = true;

            var headerClone = GetPaginatedHeader();
            // The header is measured at the content width, scaled when ScaleContents is set. Its
            // height is then converted to mm and divided by the same scale. For example, at scale
            // 0.5 this gives twice DipToMm of the measured height.
            double width = doc_vm.PageWidth_in_dip - doc_vm.Margins_in_dip * 2;
            if (doc_vm.ScaleContents)
            {
                width *= doc_vm.Scale_of_dip_to_mm;
            }
            headerClone.Measure(new Size(width, Double.PositiveInfinity));
            var desiredHeaderSize = headerClone.DesiredSize;
            double headerHeight_in_mm = BaseExporter.DipToMm(desiredHeaderSize.Height);
            if (doc_vm.ScaleContents)
            {
                headerHeight_in_mm /= doc_vm.Scale_of_dip_to_mm;
            }

            // The last argument and headerHeight_in_mm are passed with this exporter, so the pages
            // are built against this exporter's header height.
            var spreadsheetPages = PaginatedSection.ContextIdleCall_PaginateTheseControls(
                original_unpaginated_sp, doc_vm, this, 
                headerHeight_in_mm,
                true);

            pages.AddRange(spreadsheetPages);

            return pages;
        }

        /// <summary>
        /// Builds one chart page per result of the subset, each with a caption-only header. If
        /// computing or drawing throws, the pages made so far are returned and the user is
        /// notified. The finally block turns the column row back on, restores the caption, and
        /// drops every temp table a result kept.
        /// </summary>
        async Task<List<PaginatedPage>> GetBottomLevelChartPages(Dispatcher dispatcher)
        {
            var chartPages = new List<PaginatedPage>();
            var subset = grid_vm.spreadsheet.vm.subset;
            var cvm = new Composite_VM(subset);
            // Saved so the row pages that follow get the caption they had before the chart pages.
            var rowsCaption = currentHeaderCaption;

            try
            {
                try
                {
                    await cvm.ProcessNodesIntoResults(dispatcher);

                    foreach (var r in cvm.results)
                    {
                        currentHeaderCaption = r.HeaderCaption;
                        includeSpreadsheetRowInHeader = false;
                        var c = await GetChartPage_UIThread(cvm, r, doc_vm);
                        chartPages.Add(new PaginatedPage { GetPaginatedHeader(), c });
                    }
                }
                catch (Exception ex)
                {
                    // leave the chart pages out and say so, rather than
                    // giving up the whole export.
                    Trace.TraceWarning($"Bottom-level chart page not drawn: {ex}");
                    Display.Notify(
                        "Chart left out",
                        $"The pie chart page could not be drawn, so the PDF has the rows only. {ex.Message}",
                        Telbevex.WpfInterop.Display2.Category.Error);
                }
            }
            finally
            {
                // the spreadsheet rows that follow carry the column header again.
                includeSpreadsheetRowInHeader = true;
                currentHeaderCaption = rowsCaption;

                // The ?? covers a null result list, since this runs even when processing threw.
                foreach (var r in cvm.results ?? new List<CompositeResult_VM>())
                {
                    // Only results that kept a temp table are dropped. The flags are cleared
                    // afterwards so the same table is not dropped twice.
                    if (r.pn != null && r.pn.KeepTempTable && r.pn.KeptTempTable != null)
                    {
                        await r.pn.DropTempTable(subset.core, r.pn.KeptTempTable);
                        r.pn.KeepTempTable = false;
                        r.pn.KeptTempTable = null;
                    }
                }
            }

            return chartPages;
        }

        /// <summary>
        /// Builds the tree export. It measures the header with the column row, adds the cover and
        /// legend, and computes every result. For each result it adds the chart page, then, at
        /// final depth and when rows are requested, that result's rows paginated on their own. Temp
        /// tables kept by results are dropped at the end.
        /// </summary>
        async Task<List<PaginatedPage>> PreparePDF_ForPivotTree_UIThread(Dispatcher dispatcher, ActivitySubsetDefinition_VM subset)
        {
            var total_pages = new List<PaginatedPage>();

            var cvm = new Composite_VM(subset);
            var ExportOptions_Spreadsheet = ((SpreadsheetDocumentForExport_VM)doc_vm).ExportOptions_Spreadsheet;
            includeSpreadsheetRowInHeader = true;
            var headerClone = GetPaginatedHeader();
            double width = doc_vm.PageWidth_in_dip - doc_vm.Margins_in_dip * 2;
            if (doc_vm.ScaleContents)
            {
                width *= doc_vm.Scale_of_dip_to_mm;
            }
            headerClone.Measure(new Size(width, Double.PositiveInfinity));
            var desiredHeaderSize = headerClone.DesiredSize;
            double headerHeight_in_mm = BaseExporter.DipToMm(desiredHeaderSize.Height);
            if (doc_vm.ScaleContents)
            {
                headerHeight_in_mm /= doc_vm.Scale_of_dip_to_mm;
            }

            // The cover and legend come before all result pages.
            if (ExportOptions_Spreadsheet.IsCoverPageChecked == true)
                total_pages.Add(new PaginatedPage() { GetCoverPage() });

            total_pages.AddRange(await GetAttributeLegendPages());

            subset.core.maxNodeResults = 1000000; // large export: lift the cap on node results
            await cvm.ProcessNodesIntoResults(dispatcher);

            // This path compares with == false, so a null IsNoChartsChecked skips charts here.
            if (ExportOptions_Spreadsheet.IsNoChartsChecked == false)
            {
                foreach (var results_vm in cvm.results)
                {
                    currentHeaderCaption = results_vm.HeaderCaption;
                    includeSpreadsheetRowInHeader = false; // no spreadsheet rows.
                    results_vm.chartPage = await GetChartPage_UIThread(cvm, results_vm, doc_vm);
                    includeSpreadsheetRowInHeader = true;
                }
            }

            foreach (var results_vm in cvm.results)
            {
                var spreadsheetPages = new List<PaginatedPage>();
                var original_unpaginated_sp = new StackPanel
                {
                    Background = Brushes.LightYellow,
                    Margin = new Thickness(doc_vm.Margins_in_dip),
                    Width = doc_vm.ExportOptions.Page_scaled_content_area_width_in_dip,
                };

                // Set before the chart page's header and the pagination, so both use this result's
                // caption.
                currentHeaderCaption = results_vm.HeaderCaption;

                if (results_vm.chartPage != null)
                {
                    includeSpreadsheetRowInHeader = false;
                    var chart_header = new PaginatedPage
                    {
                        GetPaginatedHeader(),
                        results_vm.chartPage
                    };
                    includeSpreadsheetRowInHeader = true;
                    total_pages.Add(chart_header);
                }

                // ProcessFinalDepth is awaited before results_vm.ai_ids is read to filter the
                // rows.
                if (ExportOptions_Spreadsheet.IncludeSpreadsheetRows == true && results_vm.isFinalDepth)
                {
                    await results_vm.ProcessFinalDepth(dispatcher);

                    foreach (ColumnarRow_VM row in ss.rowItemsPanel.Items)
                    {
                        // Rows with no ai are left out. A row appears under every result whose
                        // ai_ids contain its id.
                        if (row.ai != null && results_vm.ai_ids.Contains(row.ai.id))
                        {
                            await row.PrepareForPublish(true);
                            var new_row = new ColumnarRow { DataContext = row };
                            results_vm.rows.Add(new_row);
                        }
                    }

                    if (results_vm.rows != null && results_vm.rows.Count > 0)
                    {
                        foreach (var row in results_vm.rows)
                        {
                            original_unpaginated_sp.Children.Add(row);
                        }
                    }
                }


                includeSpreadsheetRowInHeader = true;

                // Called once per result, so each result's rows follow its own chart page in
                // total_pages.
                spreadsheetPages = PaginatedSection.ContextIdleCall_PaginateTheseControls
                    (original_unpaginated_sp, doc_vm, this, headerHeight_in_mm, true);

                total_pages.AddRange(spreadsheetPages);
            }

            // Runs only when no earlier step has thrown; there is no finally here.
            foreach (var r in cvm.results)
            {
                if (r.pn != null && r.pn.KeepTempTable && r.pn.KeptTempTable != null)
                {
                    await r.pn.DropTempTable(subset.core, r.pn.KeptTempTable);
                    r.pn.KeepTempTable = false;
                    r.pn.KeptTempTable = null;
                }
            }

            return total_pages;
        }

        /// <summary>
        /// Returns a grid the size of the content area holding a centred grid at 80% of that area.
        /// The first quarter column holds the pie and the remaining three quarters hold the bar,
        /// with the caption spanning both. For example, 1000 dip of content width gives an 800 dip
        /// grid split into columns of 200 and 600, and the pie's MaxWidth is 200.
        /// </summary>
        static async Task<Grid> GetChartPage_UIThread(Composite_VM cvm, CompositeResult_VM result_vm, BaseDocument_VM doc_vm)
        {
            double centred_grid_min_height = doc_vm.ExportOptions.Page_scaled_content_area_height_in_dip * 0.8;
            double centred_grid_min_width = doc_vm.ExportOptions.Page_scaled_content_area_width_in_dip * 0.8;

            double one_quarter_of_grid_width = centred_grid_min_width * 0.25;
            double three_quarters_of_grid_width = centred_grid_min_width * 0.75;
            double grid_title_label_font_size = 22.0;

            double pie_max_width = one_quarter_of_grid_width;

            // The caption font size scales with the page. At scale 0.5 it is 11.
            double pd = grid_title_label_font_size * doc_vm.ExportOptions.Scale_of_dip_to_mm;
            var gridy = new Grid
            {
                Height = doc_vm.ExportOptions.Page_scaled_content_area_height_in_dip,
                Width = doc_vm.ExportOptions.Page_scaled_content_area_width_in_dip
            };
            var centred_grid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MinHeight = centred_grid_min_height,
                MinWidth = centred_grid_min_width
            };

            centred_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(one_quarter_of_grid_width) });
            centred_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(three_quarters_of_grid_width) });
            centred_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            centred_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var l1 = new Label()
            {
                Content = result_vm.HeaderCaption,
                FontSize = pd,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            Grid.SetColumn(l1, 0);
            Grid.SetColumnSpan(l1, 2);
            Grid.SetRow(l1, 0);
            centred_grid.Children.Add(l1);

            var spreadsheetExportOptions = ((SpreadsheetDocumentForExport_VM)doc_vm).ExportOptions_Spreadsheet;
            // Value throws InvalidOperationException if IsPieByPivotValuesChecked is null.
            result_vm.usePivotValue_for_Pie = spreadsheetExportOptions.IsPieByPivotValuesChecked.Value;

            // Charts are processed on the grid's dispatcher before the images are rendered from
            // them.
            await result_vm.ProcessCharts(centred_grid.Dispatcher);

            var i = await GenerateChartImageFiles(cvm, result_vm, doc_vm);

            // The paths are absolute files in the temp folder, so they form valid file URIs.
            var mg = new Image()
            {
                Source = new BitmapImage(new Uri(i.Item1)),
                MaxWidth = pie_max_width,
                Stretch = Stretch.Uniform,
            };

            Grid.SetColumn(mg, 0);
            Grid.SetRow(mg, 1);
            centred_grid.Children.Add(mg);

            if (i.Item2 != null)
            {
                var barChartImage = new Image()
                {
                    Source = new BitmapImage(new Uri(i.Item2)),
                    Stretch = Stretch.Uniform
                };

                Grid.SetColumn(barChartImage, 1);
                Grid.SetRow(barChartImage, 1);
                centred_grid.Children.Add(barChartImage);
            }
            else // no bar chart wanted. start at Column 0 and use two columns.
            {
                mg.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumnSpan(mg, 2);
            }

            // Layout is forced here, so the grid has its size before it is placed on a page. The
            // arranged height adds 100 × scale, for example 50 dip at scale 0.5.
            centred_grid.Measure(new(centred_grid_min_width, centred_grid_min_height));
            centred_grid.Arrange(new(new Point(0, 0), new Size(centred_grid_min_width, centred_grid_min_height + 100 * doc_vm.Scale_of_dip_to_mm)));
            centred_grid.UpdateLayout();

            gridy.Children.Add(centred_grid);

            return gridy;
        }

        /// <summary>
        /// Entry point. It returns the full path of the written PDF, or null after notifying the
        /// user when any step throws. The finally block runs in both cases: it takes every row out
        /// of publish mode and clears the busy status.
        /// </summary>
        public async Task<string> ExportToPDF(Dispatcher dispatcher)
        {
            var c = grid_vm.spreadsheet.vm.subset;

            var spreadsheetDocForExport = (SpreadsheetDocumentForExport_VM)doc_vm;

            try
            {
                spreadsheetDocForExport.ExportOptions_Spreadsheet.LoadSettings();
                spreadsheetDocForExport.ExportOptions_Spreadsheet.ProgressHeader = "Exporting Spreadsheet";
                spreadsheetDocForExport.ExportOptions_Spreadsheet
                    .Update_Busy_Status(true, "Preparing data for export to PDF...");

                // Only a true value picks the tree path; null or false uses the flat path.
                var total_pages = c.DataSourceIsPivotTreeAndHasAnotherLevel == true
                    ? await PreparePDF_ForPivotTree_UIThread(dispatcher, c)
                    : await PreparePDF_ForParentWhereClause(dispatcher);

                var imagesToAppend = new List<string>();

                // Only blobs where IsImage is true are fetched. The file name is looked up on a
                // worker thread through Task.Run, and the full paths are collected for the merge.
                if (spreadsheetDocForExport.ExportOptions_Spreadsheet.IncludeAttachmentImages == true)
                {
                    var activities = grid_vm.GetAllActivities();
                    var bfiles = await Tools.AE.GetBlobsForActivitiesAsync(activities.ids());
                    foreach (var bf in bfiles)
                    {
                        if (bf.IsImage())
                        {
                            spreadsheetDocForExport.ExportOptions_Spreadsheet
                                .Update_Busy_Status(true, $"Downloading image {bf.id}...");

                            await FileOperations.LoadFileContents_AE_TryCache(bf, false);

                            var fn = await Task.Run(() => FileOperations.GetFilename_AE(bf));

                            imagesToAppend.Add(fn);
                        }
                    }
                }

                spreadsheetDocForExport.ExportOptions_Spreadsheet
                    .Update_Busy_Status(true, "Rendering pages to PDF...");

                var simpleGridForDispatcher = new Grid();
                var r = new Random();
                var options = spreadsheetDocForExport.ExportOptions_Spreadsheet;
                // When a merge follows, opening the file waits until after the merge. Otherwise
                // CompilePagesAndPDF opens the file itself when asked.
                bool merging = imagesToAppend.Count > 0 || options.HasExtraPages;
                bool openIfNoMerge = options.OpenFileAfterExport && !merging;
                // The same random 7-digit name is used for the temp file and the output file.
                var fileNameNoExtension = $"report{r.Next(1000000, 9999999)}";

                // Invoke blocks until the render is done. ContextIdle lets pending layout and
                // render work of higher priority run first.
                simpleGridForDispatcher.Dispatcher.Invoke(() =>
                {
                    PaginatedSection.CompilePagesAndPDF(spreadsheetDocForExport,
                        App.MyDocumentsTemp(),
                        this,
                        total_pages,
                        fileNameNoExtension,
                        // opened here only when no merge follows.
                        openIfNoMerge,
                        options.IncludePageNumbers == true);
                }, DispatcherPriority.ContextIdle);

                // The later delete and move steps rely on the rendered PDF being at this path plus
                // .pdf.
                var fileWorking_noExtension = App.MyDocumentsTemp() + "\\" + fileNameNoExtension;

                if (merging)
                {
                    options.Update_Busy_Status(true, "Merging PDF pages...");

                    // LeadingFileList holds PDFs to put in front. InputFileList holds the images
                    // and then the trailing PDFs.
                    var a = new PdfMergeAction()
                    {
                        OriginalFilename = fileNameNoExtension + ".pdf",
                        FinalFileName = fileNameNoExtension + "_final.pdf",
                        WorkingDirectory = App.MyDocumentsTemp(),
                        ShortFilenameNoExtension = fileNameNoExtension,
                        LeadingFileList = options.LeadingPdfFiles()
                    };

                    // image names relative to the working directory
                    var inputFiles = new List<PdfMergeFile>();
                    inputFiles.AddRange(imagesToAppend.Select(f => new PdfMergeFile()
                    {
                        Filename = f.Replace(App.MyDocumentsTemp() + "\\", "")
                    }));
                    inputFiles.AddRange(options.TrailingPdfFiles());
                    a.InputFileList = inputFiles;

                    await MergePdfs.Go(a);

                    // The rendered file is replaced only when the merged file exists. If it does
                    // not, the unmerged file is the one moved below.
                    if (File.Exists(fileWorking_noExtension + "_final.pdf"))
                    {
                        File.Delete(fileWorking_noExtension + ".pdf");
                        File.Move(fileWorking_noExtension + "_final.pdf",
                            fileWorking_noExtension + ".pdf");
                    }
                }

                var finalFileName = options.OutputDirectory + "\\" + fileNameNoExtension;
                // The paths are compared as strings. When the output directory is spelled the same
                // as the temp folder, the file stays where it is.
                if (finalFileName != fileWorking_noExtension)
                {
                    // The two-argument File.Move throws if the destination exists, so an earlier
                    // file of the same name is deleted first.
                    if (File.Exists(finalFileName + ".pdf"))
                        File.Delete(finalFileName + ".pdf");

                    File.Move(fileWorking_noExtension + ".pdf", finalFileName + ".pdf");
                }

                // Opened here only after a merge, because CompilePagesAndPDF was told not to open
                // the file when a merge follows.
                if (merging && options.OpenFileAfterExport)
                    FileOperations.OpenFileOnWindows(finalFileName + ".pdf");

                return finalFileName + ".pdf";
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Error exporting spreadsheet to PDF. " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                return null;
            }
            finally
            {
                spreadsheetDocForExport.ExportOptions_Spreadsheet
                    .Update_Busy_Status(true, "Restoring spreadsheet UI...");

                // Every item is taken out of publish mode, including rows the tree path never
                // prepared.
                foreach (ColumnarRow_VM row in ss.rowItemsPanel.Items)
                    await row.PrepareForPublish(false);

                // The busy status is cleared last, after the rows are restored.
                spreadsheetDocForExport.ExportOptions_Spreadsheet.Update_Busy_Status(false, "");
            }
        }
    }
}
