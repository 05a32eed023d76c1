namespace Telbevex.Base.Business.Xer;

/// <summary>A whole XER file as read: the ERMHDR header, the tables in file order, and what the reader noticed.</summary>
public sealed record XerDocument(
    XerHeader Header,
    IReadOnlyList<XerTable> Tables,
    IReadOnlyList<XerFinding> Findings)
{
    /// <summary>The first table with that name (ignoring case), or null.</summary>
    public XerTable? FindTable(string name)
    {
        foreach (XerTable table in Tables)
            if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                return table;
        return null;
    }
}
