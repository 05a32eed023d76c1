/*
 * Reads the first worksheet of a workbook through ClosedXML into a jagged grid of display strings,
 * and builds a DataTable preview from that same grid. Load is the only way to construct the class.
 * It fills the grid, then hands it to BuildPreview, which treats row 0 as headers and the rest as
 * data rows. Cell reads the grid back by 0-based indices.
 */
using System.Data;
using System.Globalization;
using ClosedXML.Excel;

namespace Telbevex.Desktop.Spreadsheet;

/// <summary>
/// A worksheet read into cell values (values as strings, header first).
/// </summary>
public sealed class ImportedSheet
{
    private readonly string[][] _cells;

    // ReSharper disable once MemberCanBePrivate.Global
    public int RowCount { get; }

    // ReSharper disable once MemberCanBePrivate.Global
    public int ColumnCount { get; }

    /// <summary>DataTable view of the sheet for the user: string columns, first row used
    /// as headers, duplicate or blank headers made unique.</summary>
    public DataTable Preview { get; }

    private ImportedSheet(
        string[][] cells,
        int rows,
        int cols,
        DataTable preview)
    {
        _cells = cells;
        RowCount = rows;
        ColumnCount = cols;
        Preview = preview;
    }

    /// <summary>Value of cell (0-based); null when out of range or empty.</summary>
    public string? Cell(int row, int col) =>
        row >= 0 && row < _cells.Length && col >= 0 && col < _cells[row].Length ? _cells[row][col] : null;

    public static ImportedSheet Load(
        string path,
        bool isoDates = false)
    {
        using var wb = new XLWorkbook(path);
        var ws = wb.Worksheets.First();

        // RangeUsed is null on a sheet with no content, which gives a 0 x 0 grid. Otherwise the
        // grid spans from A1 to the last used row and column, so leading blank rows or columns
        // stay in as nulls.
        var used = ws.RangeUsed();
        var rows = used?.LastRow().RowNumber() ?? 0;
        var cols = used?.LastColumn().ColumnNumber() ?? 0;

        var cells = new string[rows][];
        for (var r = 0; r < rows; r++)
        {
            cells[r] = new string[cols];
            for (var c = 0; c < cols; c++)
            {
                var cell = ws.Cell(r + 1, c + 1);
                string? text;
                if (cell.IsEmpty())
                    text = null;
                else if (isoDates && cell.DataType == XLDataType.DateTime)
                    text = cell.GetDateTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                else
                    text = cell.GetFormattedString();
                // Empty text is stored as null, the same as an empty cell, so BuildPreview and
                // Cell see one marker for no value.
                cells[r][c] = string.IsNullOrEmpty(text) ? null : text;
            }
        }

        return new ImportedSheet(cells, rows, cols, BuildPreview(cells, rows, cols));
    }

    private static DataTable BuildPreview(
        string[][] cells,
        int rows,
        int cols)
    {
        var table = new DataTable();
        var taken = new HashSet<string>();

        for (var c = 0; c < cols; c++)
        {
            var raw = rows > 0 ? cells[0][c] : null;
            // A blank header becomes "Column N", using the 1-based column number. A repeated name
            // gets " (2)", " (3)" and so on; for example, headers A, A and blank give A, A (2) and
            // Column 3.
            var name = string.IsNullOrWhiteSpace(raw) ? $"Column {c + 1}" : raw!;
            var unique = name;
            var n = 2;
            while (!taken.Add(unique))
                unique = $"{name} ({n++})";
            table.Columns.Add(unique);
        }

        // Starts at 1 because row 0 supplied the headers; null cells become DBNull.
        for (var r = 1; r < rows; r++)
        {
            var row = table.NewRow();
            for (var c = 0; c < cols; c++)
                row[c] = cells[r][c] != null ? cells[r][c] : DBNull.Value;
            table.Rows.Add(row);
        }

        return table;
    }
}
