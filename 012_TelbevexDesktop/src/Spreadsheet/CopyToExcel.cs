using System.Text;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.UI.Core.Cells;

namespace Telbevex.Desktop.Spreadsheet;

// Copies a spreadsheet's rows onto the Windows clipboard as tab-separated values, which Excel
// pastes straight into spreadsheet cells.
internal static class CopyToExcel
{
    // Copies the selected rows (or all rows when none are selected) and returns the row count.
    public static int Go(EditorGrid gridControl)
    {
        EditorGrid_VM vm = (EditorGrid_VM)gridControl.DataContext;
        // Returns zero for an empty grid, so the clipboard is left as it was.
        if (vm?.Rows == null || vm.Rows.Count == 0) return 0;
        // Commits the edit in progress first, so a value still being typed is included.
        vm.CommitPendingEdit();

        var source = SourceRows(vm);

        var sb = new StringBuilder();
        foreach (var row in source)
        {
            bool first = true;
            foreach (var cell in row.Cells)
            {
                if (!first) sb.Append('\t');
                sb.Append(EscapeForTsv(CellToString(cell)));
                first = false;
            }
            sb.Append(Environment.NewLine);
        }

        // If the clipboard is unavailable, zero is returned, as if nothing had been copied.
        try { System.Windows.Clipboard.SetText(sb.ToString()); } catch { return 0; }
        return source.Count;
    }

    // Copies a single column from the selected rows (or all rows when none are selected), so a user
    // can paste just one column's values into Excel. col 0 is the row's activity and 1..N are its cells.
    public static int GoColumn(EditorGrid gridControl, int col)
    {
        EditorGrid_VM vm = (EditorGrid_VM)gridControl.DataContext;
        if (vm?.Rows == null || vm.Rows.Count == 0) return 0;
        // Column indexes are bounded by ColDefs, but row 0 is the activity name, so cell col-1 is
        // also checked per row.
        if (col < 0 || col >= vm.ColDefs.Count) return 0;
        vm.CommitPendingEdit();

        var source = SourceRows(vm);
        var lines = source.Select(row =>
        {
            if (col == 0) return row.ai?.D ?? "";
            if (row.Cells == null || col - 1 >= row.Cells.Count) return "";
            return CellToString(row.Cells[col - 1]);
        });

        try { System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, lines.Select(EscapeForTsv))); } catch { return 0; }
        return source.Count;
    }

    // The selected rows, or every row when none are selected.
    private static List<ColumnarRow_VM> SourceRows(EditorGrid_VM vm)
    {
        var selected = vm.Rows.Cast<ColumnarRow_VM>().Where(r => r.IsSelected == true).ToList();
        return selected.Count > 0 ? selected : vm.Rows.Cast<ColumnarRow_VM>().ToList();
    }

    // Returns the text shown for a cell; dates use the short date format and booleans read true/false.
    private static string CellToString(BaseCell_VM cell)
    {
        switch (cell)
        {
            case DateCell_VM dateCell:
                return dateCell.ValueDate?.ToShortDateString() ?? "";
            case DataRec_VM dataRecCell:
                if (dataRecCell.da?.C == DataAtt.DataTypes.Boolean)
                    return dataRecCell.ValueBoolean == true ? "true" : "false";
                return dataRecCell.ValueString ?? "";
            case ReadOnlyStringCell_VM stringCell:
                return stringCell.ValueString ?? "";
            case ReadOnlyBooleanCell_VM booleanCell:
                return booleanCell.ValueBoolean ? "true" : "false";
            default:
                return "";
        }
    }

    // Wraps a value in quotes when it would otherwise break the tab-separated cell structure,
    // doubling any embedded quotes (the standard TSV escape Excel understands).
    private static string EscapeForTsv(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // For example, a"b containing a tab becomes "a""b<tab>" in quotes, so it stays one cell.
        return s.IndexOfAny(new[] { '\t', '\r', '\n', '"' }) >= 0
            ? "\"" + s.Replace("\"", "\"\"") + "\""
            : s;
    }
}
