using Telbevex.Base.Exporting;
using Telbevex.WpfInterop;
using ClosedXML.Excel;
using System;

namespace Telbevex.Desktop.Spreadsheet
{
    // A worksheet being written cell by cell. The caller asks for (row 0, col 0) positions and
    // this maps them onto ClosedXML's (row 1, column 1), so every exporter has a single write loop.
    //
    // Value types are kept rather than flattened to text, and notes are written as cell comments.
    internal sealed class XlsxSheet
    {
        internal IXLWorksheet Ws { get; }
        private bool _hasHeader;

        // True when the caller has laid the sheet out itself; Finish then leaves the worksheet alone.
        internal bool LaidOutByCaller { get; set; }

        internal XlsxSheet(IXLWorksheet ws)
        {
            Ws = ws;
        }

        /// <summary>
        /// Positions are zero-based; a null value still counts toward the written bounds, so Finish
        /// formats over it.
        /// </summary>
        internal void Set(int row, int col, object value)
        {
            Track(row, col);
            if (value == null) return;

            IXLCell cell = Ws.Cell(row + 1, col + 1);
            switch (value)
            {
                case string s:
                    // A string starting with "=" is written as text, never as a formula.
                    cell.Value = s.StartsWith("=") ? "'" + s : s;
                    break;
                case int i:
                    cell.Value = i;
                    break;
                case long l:
                    cell.Value = l;
                    break;
                case double d:
                    cell.Value = d;
                    break;
                case decimal m:
                    cell.Value = m;
                    break;
                case bool b:
                    cell.Value = b;
                    break;
                case DateTime dt:
                    // Date AND time - a proper datetime cell.
                    cell.Value = dt;
                    cell.Style.DateFormat.Format = "yyyy-MM-dd HH:mm";
                    break;
                default:
                    // Any other type is written as its text.
                    cell.Value = value.ToString() ?? "";
                    break;
            }
        }

        internal void SetHeader(int col, string text)
        {
            Set(0, col, text);
            // A header row makes Finish style row 1 as a header and freeze it; without one the
            // whole range is styled as body.
            _hasHeader = true;
        }

        // A note rather than another value - invisible until someone looks for it.
        internal void Note(int row, int col, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            Track(row, col);
            Ws.Cell(row + 1, col + 1).GetComment().AddText(text);
        }

        // Wrap a cell's own text.
        internal void Wrap(int row, int col)
        {
            Track(row, col);
            Ws.Cell(row + 1, col + 1).Style.Alignment.WrapText = true;
        }

        // The bounds of what was written, so Finish formats exactly that.
        private int _maxRow = -1, _maxCol = -1;

        private void Track(int row, int col)
        {
            if (row > _maxRow) _maxRow = row;
            if (col > _maxCol) _maxCol = col;
        }

        // Applies the shared layout. A no-op when the caller has laid the sheet out itself.
        internal void Finish()
        {
            if (LaidOutByCaller) return;
            // Nothing written means nothing to style.
            if (_maxRow < 0 || _maxCol < 0) return;
            if (!_hasHeader) { XlsxStyle.Body(Ws, 1, 1, _maxCol + 1, _maxRow + 1); return; }
            XlsxStyle.HeaderRow(Ws, 1, 1, _maxCol + 1);
            XlsxStyle.Finish(Ws, 1, 1, _maxCol + 1, _maxRow + 1);
        }
    }

    internal sealed class XlsxWorkbook : IDisposable
    {
        private readonly XLWorkbook _wb = new XLWorkbook();
        private readonly System.Collections.Generic.List<XlsxSheet> _sheets = new System.Collections.Generic.List<XlsxSheet>();

        internal XlsxSheet AddSheet(string name = "Export")
        {
            // The name is made valid for Excel first; two sheets that end up with the same name
            // are not made distinct here.
            XlsxSheet s = new XlsxSheet(_wb.AddWorksheet(SafeSheetName(name)));
            _sheets.Add(s);
            return s;
        }

        internal void Save(string manualFilename = "", bool openFile = true)
        {
            string p = "";
            try
            {
                if (string.IsNullOrEmpty(manualFilename))
                {
                    Random r = new Random();
                    // A random five-digit suffix, e.g. ae_export_48213.xlsx; two exports can still
                    // draw the same number.
                    manualFilename = $"ae_export_{r.Next(10000, 99999)}.xlsx";
                }
                p = GeneralContext.dbAE_tempDir + "\\" + manualFilename;
                // Every sheet is finished just before saving, so styling sees all written cells.
                foreach (var s in _sheets) s.Finish();
                _wb.SaveAs(p);
                if (openFile) AppWorkflows.FileOperations.OpenFileOnWindows(p);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, not thrown; SaveTo instead lets them reach the
                // caller.
                Display.Notify("Excel Export Error", ex.Message + " - " + p, Display2.Category.Error);
            }
        }

        // Saves to an explicit path instead of a generated temp path.
        internal void SaveTo(string path, bool openFile)
        {
            foreach (var s in _sheets) s.Finish();
            _wb.SaveAs(path);
            if (openFile) AppWorkflows.FileOperations.OpenFileOnWindows(path);
        }

        // Excel's rules on a worksheet NAME: no : \ / ? * [ ], and at most 31 characters.
        private static string SafeSheetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Export";
            foreach (char c in new[] { ':', '\\', '/', '?', '*', '[', ']' })
                name = name.Replace(c, ' ');
            // Forbidden characters become spaces, then the name is cut to 31: a 40-character name
            // keeps its first 31.
            return name.Length <= 31 ? name : name.Substring(0, 31);
        }

        public void Dispose() { _wb.Dispose(); }
    }
}
