using System.Globalization;

namespace Telbevex.Base.Business.Xer;

/// <summary>
/// One %T table of an XER file: its field names and its rows of raw cells, each row as long as
/// the field list. Typed reads name the field; a missing field, a row out of range or an empty
/// cell all read as null.
/// </summary>
public sealed class XerTable
{
    private readonly Dictionary<string, int> _index = new(StringComparer.OrdinalIgnoreCase);

    public string Name { get; }
    public IReadOnlyList<string> Fields { get; }
    public IReadOnlyList<string[]> Rows { get; }

    public XerTable(string name, IReadOnlyList<string> fields, IReadOnlyList<string[]> rows)
    {
        Name = name;
        Fields = fields;
        Rows = rows;
        // The first column of a repeated field name wins.
        for (int i = 0; i < fields.Count; i++)
            _index.TryAdd(fields[i], i);
    }

    /// <summary>Whether the table has the column; field names compare without case.</summary>
    public bool HasField(string field) => _index.ContainsKey(field);

    public string? GetString(int row, string field)
    {
        if (row < 0 || row >= Rows.Count || !_index.TryGetValue(field, out int col))
            return null;
        string[] cells = Rows[row];
        return col < cells.Length && !string.IsNullOrEmpty(cells[col]) ? cells[col] : null;
    }

    public int? GetInt(int row, string field)
        => int.TryParse(GetString(row, field), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : null;

    public double? GetDouble(int row, string field)
        => double.TryParse(GetString(row, field), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : null;

    public DateTime? GetDate(int row, string field) => XerReader.ParseDate(GetString(row, field));
}
