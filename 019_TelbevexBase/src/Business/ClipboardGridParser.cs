namespace Telbevex.Base.Business;

/// <summary>What a paste from a spreadsheet holds: rows of tab-separated cells. What a cell is worth stays with the caller.</summary>
public static class ClipboardGridParser
{
    /// <summary>The grid of rows and cells. A trailing empty line comes only from a final line break and is not a row; a line with no tab is one cell.</summary>
    public static List<string[]> Parse(string? text, string lineBreak = "\r\n")
    {
        var rows = new List<string[]>();
        if (string.IsNullOrEmpty(text)) return rows;
        // Only the given break splits lines; with the default, a lone "\n" stays inside a cell.
        var lines = text.Split(lineBreak, StringSplitOptions.None);
        var count = lines.Length;
        // Only one trailing empty line is dropped, and never when it is the only line, so "a\r\n"
        // is one row and "\r\n" one empty row.
        if (count > 1 && lines[count - 1].Length == 0) count--;
        // Cells are not unquoted here, so a tab inside a quoted cell still splits it.
        for (var index = 0; index < count; index++) rows.Add(lines[index].Split('\t', StringSplitOptions.None));
        return rows;
    }

    /// <summary>How many pasted rows fit on the sheet from the start row down; a paste never adds a row, the part that would not fit is cut.</summary>
    public static int RowsThatFit(int rowCount, int startRowOneBased, int sheetRowCount) =>
        startRowOneBased < 1 || startRowOneBased > sheetRowCount || rowCount <= 0 ? 0 : Math.Min(rowCount, sheetRowCount - startRowOneBased + 1);

    /// <summary>A cell wrapped in double quotes, without them; any other value as it is.</summary>
    public static string Unquote(string value) => value.Length > 3 && value[0] == '"' && value[^1] == '"' ? value[1..^1] : value;
}
