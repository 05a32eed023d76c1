/*
 * View model behind the spreadsheet PDF export options window, holding the choices the user can
 * change before export. The constructor takes page size, scale, margins, titles and a packed
 * integer of option flags from the sheet's saved report attributes. It then settles the final
 * titles, options and page setup through the shared SpreadsheetPdfRules helpers.
 * DeserialiseOptions and SerialiseOptions turn that integer into the checkbox properties and back.
 * Page setup edits refresh a column-fit warning and the page-edge guide on the grid's
 * EditorGrid_VM. A cover image can be loaded from a file or cleared, with its visibility and name
 * label kept in step.
 */
using Telbevex.Base.Objects;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfSharp.Pdf.Content;
using System;
using System.Linq;
using System.Text.Json;
using ClosedXML.Excel;
using Telbevex.Base;
using System.Printing;
using System.Windows;
using PdfSharp.Pdf;
using Telbevex.Base.DataResults;
using System.Windows.Media.Imaging;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions
    {
    /// <summary>
    /// Builds on BaseExportOptions_VM, which supplies the page properties (PageWidth_in_mm,
    /// PageHeight_in_mm, Margins_in_mm, Scale_of_dip_to_mm) and IsCoverPageChecked and
    /// IncludePageNumbers used below.
    /// </summary>
    public class SpreadsheetExportOptions_VM : BaseExportOptions_VM
        {
        // thes for the view
        #region properties

        private bool? _IsNoChartsChecked = false;
        /// <summary>
        /// The three chart flags (no charts, pie by states, pie by pivot values) are set together
        /// by DeserialiseOptions, and only when the source is a pivot tree.
        /// </summary>
        public bool? IsNoChartsChecked { get { return _IsNoChartsChecked; } set { _IsNoChartsChecked = value; RaisePropertyChanged("IsNoChartsChecked"); } }

        private bool? _IsPieByPivotValuesChecked = false;
        public bool? IsPieByPivotValuesChecked { get { return _IsPieByPivotValuesChecked; } set { _IsPieByPivotValuesChecked = value; RaisePropertyChanged("IsPieByPivotValuesChecked"); } }

        private bool? _IsPieByStatesChecked = false;
        public bool? IsPieByStatesChecked { get { return _IsPieByStatesChecked; } set { _IsPieByStatesChecked = value; RaisePropertyChanged("IsPieByStatesChecked"); } }

        private bool? _IncludeSpreadsheetRows;
        /// <summary>
        /// Has no initializer, so it stays null until DeserialiseOptions runs; SerialiseOptions
        /// reads null as false.
        /// </summary>
        public bool? IncludeSpreadsheetRows { get { return _IncludeSpreadsheetRows; } set { _IncludeSpreadsheetRows = value; RaisePropertyChanged(nameof(IncludeSpreadsheetRows)); } }

        private bool? _IncludeAttachmentImages = false;
        public bool? IncludeAttachmentImages { get { return _IncludeAttachmentImages; } set { _IncludeAttachmentImages = value; RaisePropertyChanged(nameof(IncludeAttachmentImages)); } }

        private bool? _IncludeAttributeLegend = false;
        public bool? IncludeAttributeLegend { get { return _IncludeAttributeLegend; } set { _IncludeAttributeLegend = value; RaisePropertyChanged(nameof(IncludeAttributeLegend)); } }


        private string? _Title1;
        public string? Title1 { get { return _Title1; } set { _Title1 = value; RaisePropertyChanged("Title1"); } }

        private string? _Title2;
        public string? Title2 { get { return _Title2; } set { _Title2 = value; RaisePropertyChanged("Title2"); } }

        private string? _Title3;
        public string? Title3 { get { return _Title3; } set { _Title3 = value; RaisePropertyChanged("Title3"); } }

        private string? _Title4;
        public string? Title4 { get { return _Title4; } set { _Title4 = value; RaisePropertyChanged("Title4"); } }

        private string? _CoverText;
        public string? CoverText { get { return _CoverText; } set { _CoverText = value; RaisePropertyChanged(nameof(CoverText)); } }


        // Optional central image shown on the first (cover) page of the
        // exported PDF. Null when no image has been chosen. When set, the
        // CoverImageVisibility property becomes Visible.
        private System.Windows.Media.ImageSource? _CoverImage;
        /// <summary>
        /// The setter raises CoverImageVisibility as well, because that property has no field of
        /// its own and is worked out from _CoverImage.
        /// </summary>
        public System.Windows.Media.ImageSource? CoverImage { get { return _CoverImage; } private set { _CoverImage = value; RaisePropertyChanged(nameof(CoverImage)); RaisePropertyChanged(nameof(CoverImageVisibility)); } }

        public System.Windows.Visibility CoverImageVisibility
            {
            get
                {
                return (_CoverImage == null) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
            }

        // File-name label so the user can see what is currently selected.
        // "None chosen" by default.
        private string? _CoverImageName;
        /// <summary>
        /// The getter swaps null for "None chosen", so clearing the name brings the default label
        /// back.
        /// </summary>
        public string? CoverImageName { get { return _CoverImageName ?? "None chosen"; } private set { _CoverImageName = value; RaisePropertyChanged(nameof(CoverImageName)); } }

        /// <summary>File filter for the cover image picker. PDFs cannot be embedded as a picture, so only raster formats are offered.</summary>
        public const string CoverImageFileFilter =
            "Pictures (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff";

        // Loads the chosen file and turns it into an image source. Returns null
        // on success, or an error message if the file could not be used (e.g.
        // corrupt or a format that cannot be decoded) so the caller can report it.
        public string? SetCoverImage(string path)
            {
            try
                {
                // Every step sits inside the try, so a bad path, unreadable file or undecodable
                // image ends up as a returned message rather than an exception for the caller.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad; // read fully so the file can be released
                // Colour profiles embedded in the file are ignored while decoding.
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // The path must be absolute; a relative path makes the Uri constructor throw, and
                // that error's message is returned.
                bitmap.UriSource = new Uri(path, UriKind.Absolute);
                bitmap.EndInit();
                // Freezing makes the bitmap read-only so it can be used from other threads, such
                // as during export.
                bitmap.Freeze();
                CoverImage = bitmap;
                // The name is set only after the image is in place, so a failed load leaves the
                // earlier image and label as they were.
                CoverImageName = System.IO.Path.GetFileName(path);
                return null;
                }
            catch (Exception ex)
                {
                return ex.Message;
                }
            }

        /// <summary>
        /// Resets both the image and the label, which sets the cover image visibility to Collapsed
        /// and the label to "None chosen".
        /// </summary>
        public void ClearCoverImage()
            {
            CoverImage = null;
            CoverImageName = null;
            }


        public bool DataSourceIsPivotTreeAndHasAnotherLevel { get; set; }
        public bool DataSourceIsPivotTree { get; set; }
        /// <summary>
        /// The pie-by-pivot-values choice shows only when the pivot tree source has a further
        /// level, which the constructor passes in.
        /// </summary>
        public Visibility PieByPivotValueVisibility {
            get
                {
                if (DataSourceIsPivotTreeAndHasAnotherLevel == false)
                    {
                    return Visibility.Collapsed;
                    }
                else
                    {
                    return Visibility.Visible;
                    }
                }
            }

        /// <summary>
        /// Set once in the constructor from the same further-level flag; it raises no change
        /// notification.
        /// </summary>
        public Visibility PivotOptionsVisibility { get; set; }

        /// <summary>
        /// The grid whose EditorGrid_VM is reached through DataContext, for column definitions and
        /// the page-break offset.
        /// </summary>
        public Spreadsheet.Editors.EditorGrid ss { get; private set; }
        public Spreadsheet.Spreadsheet_VM? Sheet { get; private set; }

        // warns when the columns would not fit across the page's content width.
        private string? _ColumnFitWarning;
        public string? ColumnFitWarning { get { return _ColumnFitWarning; } private set { _ColumnFitWarning = value; RaisePropertyChanged(nameof(ColumnFitWarning)); RaisePropertyChanged(nameof(ColumnFitWarningVisibility)); } }

        public Visibility ColumnFitWarningVisibility
            {
            get
                {
                // Any non-empty warning text shows the warning panel; null or "" hides it.
                return string.IsNullOrEmpty(_ColumnFitWarning) == false ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        protected override void OnPageSetupChanged()
            {
            // the height/width/scale/margins were just edited, so refresh the
            // column-fit warning and keep the page edge guide in line with the new rules.
            UpdateColumnFitWarning();
            UpdateGridPageEdge();
            }

        // current page rules as a plain value object, for the width/column checks.
        public Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPageSetup PageSetup
            {
            get
                {
                // Builds a new value object each time from the base page properties, so it always
                // matches the current edits.
                return new Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPageSetup(PageWidth_in_mm, PageHeight_in_mm, Margins_in_mm, Scale_of_dip_to_mm);
                }
            }

        private void UpdateGridPageEdge()
            {
            var gridVM = ss?.DataContext as Spreadsheet.Editors.EditorGrid_VM;
            // If the grid view model is missing, or width or scale is zero or negative, the offset
            // is left as it was.
            if (gridVM != null && PageWidth_in_mm > 0 && Scale_of_dip_to_mm > 0)
                {
                gridVM.PageBreakOffsetDip = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.PageBreakOffsetDip(PageSetup);
                }
            }

        private void UpdateColumnFitWarning()
            {
            var gridVM = ss?.DataContext as Spreadsheet.Editors.EditorGrid_VM;
            // Without a grid, column definitions or a positive width and scale no check can be
            // made, so any old warning is cleared.
            if (gridVM == null || gridVM.ColDefs == null || PageWidth_in_mm <= 0 || Scale_of_dip_to_mm <= 0)
                {
                ColumnFitWarning = null;
                return;
                }
            var hidden = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.ColumnFitWarning(
                Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.FitColumns(
                    gridVM.ColDefs.Select(cd => (cd.Caption ?? "", cd.Size.IsAbsolute ? cd.Size.Value : 0.0)).ToList(),
                    Page_scaled_content_area_width_in_dip),
                PageWidth_in_mm, PageHeight_in_mm, Margins_in_mm, ScaleMax);
            var narrow = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.NarrowColumnsWarning(
                gridVM.ColDefs.Skip(1).Where(cd => cd.Size.IsAbsolute).Select(cd => (cd.Caption ?? "", cd.Size.Value)).ToList());
            // Merges the two checks: both null gives null, one null gives the other, and both
            // present gives the hidden-columns text and the narrow-columns text on separate lines.
            ColumnFitWarning = hidden == null && narrow == null ? null : (hidden == null ? narrow : (narrow == null ? hidden : hidden + Environment.NewLine + narrow));
            }

        #endregion
        // this one is for the vm

        public SpreadsheetExportOptions_VM(Spreadsheet.Editors.EditorGrid ss, bool DataSourceIsPivotTreeAndHasAnotherLevel, bool dataSourceIsPivotTree) : base(Contexts.Spreadsheet)
            {
            
            // Starting at zero, a size not found in the saved attributes stays 0 in the PageSetup
            // passed to StartingPageSetup further down.
            PageHeight_in_mm = 0;
            PageWidth_in_mm = 0;
            this.ss = ss;
            this.DataSourceIsPivotTreeAndHasAnotherLevel = DataSourceIsPivotTreeAndHasAnotherLevel;
            // A source with a further pivot level always counts as a pivot tree too, even when
            // dataSourceIsPivotTree is false.
            DataSourceIsPivotTree = dataSourceIsPivotTree | DataSourceIsPivotTreeAndHasAnotherLevel;

            // Stays 0 when no saved options exist, which sends the code further down to the
            // default options.
            int pdfOptions = 0;
            string[]? pdfTitlesFromSaved = null;

            IncludePageNumbers = Desktop.Properties.Settings.Default.IncludePageNumbers;
            
            TitleText = "Spreadsheet PDF Options";

            // ss is used here without a null check, so the constructor needs a grid.
            var gridVM = ss.DataContext as Spreadsheet.Editors.EditorGrid_VM;
            if (gridVM != null)
                {
                var sheetVM = gridVM.spreadsheet?.DataContext as Spreadsheet.Spreadsheet_VM;
                if (sheetVM != null)
                    {
                    Sheet = sheetVM; // keep a handle on the sheet
                    if (sheetVM.subset?.sso != null)
                        {
                        var kpw = sheetVM.subset.sso;
                        // Each saved report value is read from SystemAtts by its SysAttIdx slot; a
                        // null DataRec means nothing was stored, and the property keeps its
                        // current value.
                        var ph = kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.PageHeightMM].DataRec;
                        if (ph != null)
                            {
                            PageHeight_in_mm = ph.vDouble();
                            }
                        var pw = kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.PageWidthMM].DataRec;
                        if (pw != null)
                            {
                            PageWidth_in_mm = pw.vDouble();
                            }
                        var sc = kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.PageScale].DataRec;
                        if (sc != null)
                            {
                            // carry the persisted scale into the export.
                            Scale_of_dip_to_mm = sc.vDouble();
                            }
                        var mg = kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.PageMarginsMM].DataRec;
                        if (mg != null)
                            {
                            Margins_in_mm = mg.vDouble();
                            }
                        // Titles that were not saved come through as null entries, so
                        // DefaultTitles always gets four slots.
                        pdfTitlesFromSaved = new string[]
                            {
                            kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.Title1].DataRec?.vString(),
                            kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.Title2].DataRec?.vString(),
                            kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.Title3].DataRec?.vString(),
                            kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.Title4].DataRec?.vString(),
                            };
                        var pdfOptionValue = kpw.SystemAtts[(int)Telbevex.Base.Objects.PivotTree.SavedReport.SysAttIdx.IntegerOptions].DataRec;
                        if (pdfOptionValue != null)
                            {
                            // The stored number is a double; the cast drops any fractional part.
                            pdfOptions = (int)pdfOptionValue.vDouble();
                            }
                        }
                    }
                }

            // the shared rule gives the four titles in order - a live running-setting
            // value, then the sheet's own saved title, then the default, per title.
            var defaultTitles = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.DefaultTitles(Sheet?.PdfTitles, pdfTitlesFromSaved);
            // Expects DefaultTitles to return at least four entries, taken in order.
            Title1 = defaultTitles[0];
            Title2 = defaultTitles[1];
            Title3 = defaultTitles[2];
            Title4 = defaultTitles[3];

            if (this.DataSourceIsPivotTreeAndHasAnotherLevel == true)
                {
                PivotOptionsVisibility = Visibility.Visible;
                }
            else
                {
                PivotOptionsVisibility = Visibility.Collapsed;
                }
            // A stored value of 0 is treated the same as no stored value, so options saved with
            // every flag off come back as the defaults.
            if (pdfOptions == 0)
                {
                // default the report options from the shared rule.
                pdfOptions = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.DefaultOptions(DataSourceIsPivotTree);
                }
            // Runs after the pivot flags are set, because DeserialiseOptions reads them to decide
            // whether to set the chart choices.
            DeserialiseOptions(pdfOptions);
            var pageSetup = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.StartingPageSetup(Sheet?.PdfPageSetup, PageSetup); // the persisted sheet setup, else the defaults
            // These replace the saved-report values read above, which reached StartingPageSetup
            // only through the PageSetup argument as the fallback.
            PageHeight_in_mm = pageSetup.HeightMm;
            PageWidth_in_mm = pageSetup.WidthMm;
            Scale_of_dip_to_mm = pageSetup.Scale;
            Margins_in_mm = pageSetup.MarginsMm;

            // Called directly so the warning is correct when the window opens, using the final
            // page setup.
            UpdateColumnFitWarning();
            }


        /// <summary>
        /// Unpacks the integer into flags and copies each flag to its checkbox property.
        /// </summary>
        public void DeserialiseOptions(int val)
            {
            var o = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.UnpackOptions(val);
            IsCoverPageChecked = o.CoverPage;
            IncludeSpreadsheetRows = o.SpreadsheetRows;
            IncludePageNumbers = o.PageNumbers;
            IncludeAttachmentImages = o.AttachmentImages;
            IncludeAttributeLegend = o.AttributeLegend;
            // For a non-pivot source the three chart flags keep their current values, which are
            // false on a new instance.
            if (DataSourceIsPivotTree)
                {
                // ChartChoiceFor takes the further-level flag, so the unpacked pie choice can
                // depend on whether pie by pivot values is offered.
                var c = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.ChartChoiceFor(o, DataSourceIsPivotTreeAndHasAnotherLevel);
                IsNoChartsChecked = c.NoCharts;
                IsPieByStatesChecked = c.PieByStates;
                IsPieByPivotValuesChecked = c.PieByValues;
                }
            }

        /// <summary>
        /// Reverses DeserialiseOptions: null checkboxes count as false, and the result is the
        /// integer the constructor reads back as saved options.
        /// </summary>
        public int SerialiseOptions()
            {
            // pies are only recorded for a pivot source.
            return Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.PackOptions(
                new Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfOptionValues(
                    IsCoverPageChecked ?? false, IncludeSpreadsheetRows ?? false, IncludePageNumbers ?? false,
                    IncludeAttachmentImages ?? false, IsNoChartsChecked ?? false, IsPieByStatesChecked ?? false, IsPieByPivotValuesChecked ?? false,
                    IncludeAttributeLegend ?? false),
                DataSourceIsPivotTree);
            }



       

        }
    }
