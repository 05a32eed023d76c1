using Telbevex.Base.Business.Xer;
using Telbevex.WpfInterop;
using ClosedXML.Excel;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
    /// <summary>
    /// Viewer for a P6 .xer schedule: the project's WBS tree and its activities.
    /// Selecting a WBS node filters the activity grid to that node.
    /// </summary>
    public partial class XerViewerWindow : CustomChromeLibrary.CustomChromeWindow
    {
        private readonly XerViewer_VM _vm;
        private readonly string _fileName;

        public XerViewerWindow(XerViewer_VM vm, string fileName)
        {
            InitializeComponent();
            Owner    = Application.Current.MainWindow;
            _vm      = vm;
            _fileName = fileName;
            DataContext = vm;
            Title    = "P6 schedule (reference) — " + fileName;

            // A node that is not an XerWbsNode becomes null, which filters the same way as "Show
            // all".
            tvWbs.SelectedItemChanged += (_, e) => _vm.FilterByWbs(e.NewValue as XerWbsNode);
            btnShowAll.Click += (_, _) => _vm.FilterByWbs(null);

            // Tab 2: date the re-dated schedule. Default = next Monday.
            dpAnchor.SelectedDate = NextMonday(DateTime.Today);
            btnRunCompare.Click   += async (_, _) => await RunCompareAsync();
            btnExportCsv.Click    += (_, _) => ExportCsv();

            // Tab 3: progress — compute actual dates from the project's Work Packages,
            // then save the file as an .xer or a workbook.
            btnComputeProgress.Click += async (_, _) => await ComputeProgressAsync();
            btnSaveProgressXer.Click += (_, _) => SaveProgressXer();
            btnSaveProgressXlsx.Click += (_, _) => SaveProgressXlsx();

            // Dependency-map catalogue is fetched on load and whenever the compare tab is selected.
            Loaded += async (_, _) => await _vm.LoadCompareMapsAsync();
            // Selection changes of inner controls bubble up here too; only a tab switch reloads the
            // catalogue, so picking a map does not clear the pick.
            tabs.SelectionChanged += async (_, e) =>
            {
                if (e.OriginalSource == tabs && tabs.SelectedItem == tiCompare)
                    await _vm.LoadCompareMapsAsync();
            };
        }

        /// <summary>
        /// The first Monday after the given date.
        /// </summary>
        private static DateTime NextMonday(DateTime from)
        {
            // Starts a day ahead, so a Monday input gives the following Monday, never the same
            // day. For example, Monday 6 gives Monday 13 and Saturday 4 gives Monday 6.
            var d = from.AddDays(1);
            while (d.DayOfWeek != DayOfWeek.Monday) d = d.AddDays(1);
            return d;
        }

        /// <summary>
        /// Tab 2 → run: validate the inputs, run the dry-run comparison and show its status.
        /// </summary>
        private async Task RunCompareAsync()
        {
            if (cboMap.SelectedItem is not MapItem_VM map)
            {
                lblCompareStatus.Text = "Pick a dependency map first.";
                return;
            }
            if (dpAnchor.SelectedDate is not { } anchorDate)
            {
                lblCompareStatus.Text = "Pick an anchor date first.";
                return;
            }
            // Parsed with the invariant culture, so "0.5" is always read with a dot as the decimal
            // separator, whatever the user's locale. Zero, negatives and text that does not parse
            // are rejected before the button is disabled.
            if (!double.TryParse(txtDaysPerActivity.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var dpa) || dpa <= 0)
            {
                lblCompareStatus.Text = "Days per activity must be a positive number (e.g. 0.5).";
                return;
            }

            // Disabled for the length of the awaited call so a second click cannot start an
            // overlapping run. The finally block turns it back on, whether the run succeeded or
            // threw.
            btnRunCompare.IsEnabled = false;
            lblCompareStatus.Text   = "Resolving the map and running the dry-run derivation…";
            try
            {
                lblCompareStatus.Text = await _vm.RunCompareAsync(map, anchorDate, dpa);
            }
            catch (Exception ex)
            {
                lblCompareStatus.Text = "Compare failed: " + ex.Message;
            }
            finally
            {
                btnRunCompare.IsEnabled = true;
            }
        }

        /// <summary>Tab 2: save the variance table to CSV.</summary>
        private void ExportCsv()
        {
            var csv = _vm.CompareCsv();
            // A null result means there is nothing to export, so no dialog is shown.
            if (csv is null) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter   = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                FileName = "p6-compare.csv",
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                File.WriteAllText(dlg.FileName, csv);
                Display.Notify("P6 compare", "Comparison exported.\n" + dlg.FileName, Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("P6 compare", "Could not write the file:\n" + ex.Message, Display2.Category.Error);
            }
        }

        /// <summary>
        /// Tab 3 → compute: work out the progress from the project's Work Packages.
        /// Nothing is written until save.
        /// </summary>
        private async Task ComputeProgressAsync()
        {
            btnComputeProgress.IsEnabled = false;
            lblProgressStatus.Text       = "Reading the project's Work Packages…";
            try
            {
                // The callback sets the label while the run is in progress. Whatever string the
                // call returns then replaces the last progress message.
                lblProgressStatus.Text = await _vm.ComputeProgressAsync(
                    s => lblProgressStatus.Text = s);
            }
            catch (Exception ex)
            {
                lblProgressStatus.Text = "Compute failed: " + ex.Message;
            }
            finally
            {
                btnComputeProgress.IsEnabled = true;
            }
        }

        /// <summary>Tab 3: save the whole updated schedule as a NEW .xer (the source stays untouched).</summary>
        private void SaveProgressXer()
        {
            var text = _vm.ProgressXerText();
            // A null result means there is nothing to save, so no dialog is shown.
            if (text is null) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter   = "XER Files (*.xer)|*.xer|All Files (*.*)|*.*",
                FileName = $"{Path.GetFileNameWithoutExtension(_fileName)}-progress-{DateTime.Now:yyyyMMdd}.xer",
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                // Written as Latin-1 rather than the default UTF-8, so the saved file holds one
                // byte per character and carries no byte-order mark at the start.
                File.WriteAllText(dlg.FileName, text, Encoding.Latin1);
                Display.Notify("P6 progress export", "Progress XER saved.\n" + dlg.FileName, Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("P6 progress export", "Could not write the file:\n" + ex.Message, Display2.Category.Error);
            }
        }

        /// <summary>Tab 3: save the result grid as an Excel workbook (or CSV).</summary>
        private void SaveProgressXlsx()
        {
            if (!_vm.HasProgressResult) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter   = "Excel Workbook (*.xlsx)|*.xlsx|CSV Files (*.csv)|*.csv",
                FileName = $"{Path.GetFileNameWithoutExtension(_fileName)}-progress-{DateTime.Now:yyyyMMdd}.xlsx",
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                // The extension the user typed decides the format, not the filter index. Any name
                // that does not end in ".csv" (case-insensitive) is written as a workbook.
                if (string.Equals(Path.GetExtension(dlg.FileName), ".csv", StringComparison.OrdinalIgnoreCase))
                    File.WriteAllText(dlg.FileName, _vm.ProgressCsv());
                else
                    WriteProgressXlsx(dlg.FileName);

                Display.Notify("P6 progress export", "Progress spreadsheet saved.\n" + dlg.FileName, Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("P6 progress export", "Could not write the file:\n" + ex.Message, Display2.Category.Error);
            }
        }

        /// <summary>ClosedXML workbook with a Progress sheet; dates as dates, % as 0.0% fractions.</summary>
        private void WriteProgressXlsx(string path)
        {
            var rows = _vm.ProgressRowsForSpreadsheet();
            // A null row set writes nothing, yet the caller still reports that the spreadsheet was
            // saved.
            if (rows is null) return;

            using var wb = new XLWorkbook();
            var ws = wb.AddWorksheet("Progress");

            string[] headers = { "Activity ID", "Activity Name", "Physical % Complete", "Actual Start", "Actual Finish", "Approved", "Total", "Status" };
            // ClosedXML cells are 1-based, so header c goes in column c + 1 and data rows start at
            // row 2.
            for (var c = 0; c < headers.Length; c++) ws.Cell(1, c + 1).Value = headers[c];
            ws.Row(1).Style.Font.Bold = true;

            var r = 2;
            foreach (var row in rows)
            {
                ws.Cell(r, 1).Value = row.TaskCode;
                ws.Cell(r, 2).Value = row.TaskName ?? "";
                // Stored as a fraction so the "0.#%" format shows it as a percentage. For example,
                // 37.5 is stored as 0.375 and shown as 37.5%.
                ws.Cell(r, 3).Value = row.Percent / 100.0;
                ws.Cell(r, 3).Style.NumberFormat.Format = "0.#%";
                // Only the date part is kept, and the time of day is dropped. Missing dates leave
                // the cell empty rather than holding a placeholder.
                if (row.ActualStart is { } s)  { ws.Cell(r, 4).Value = s.Date; ws.Cell(r, 4).Style.DateFormat.Format = "yyyy-MM-dd"; }
                if (row.ActualFinish is { } f) { ws.Cell(r, 5).Value = f.Date; ws.Cell(r, 5).Style.DateFormat.Format = "yyyy-MM-dd"; }
                ws.Cell(r, 6).Value = row.Approved;
                ws.Cell(r, 7).Value = row.Total;
                ws.Cell(r, 8).Value = row.Status.ToString();
                r++;
            }
            ws.Columns().AdjustToContents();
            wb.SaveAs(path);
        }
    }
}
