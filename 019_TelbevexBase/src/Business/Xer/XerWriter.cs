namespace Telbevex.Base.Business.Xer;

/// <summary>
/// Writes an <see cref="XerDocument"/> back as XER text, in the layout <see cref="XerReader"/>
/// reads: the ERMHDR line, each table as %T, %F and %R lines in order, then %E.
/// </summary>
public static class XerWriter
{
    public static string Write(XerDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        var sb = new System.Text.StringBuilder();
        AppendLine(sb, "ERMHDR", document.Header.RawFields);
        foreach (XerTable table in document.Tables)
        {
            AppendLine(sb, "%T", [table.Name]);
            AppendLine(sb, "%F", table.Fields);
            foreach (string[] row in table.Rows)
                AppendLine(sb, "%R", row);
        }
        sb.Append("%E\r\n");
        return sb.ToString();
    }

    // A null cell is written empty; P6 files end lines with CR LF.
    private static void AppendLine(System.Text.StringBuilder sb, string tag, IReadOnlyList<string?> values)
    {
        sb.Append(tag);
        foreach (string? value in values)
            sb.Append('\t').Append(value ?? string.Empty);
        sb.Append("\r\n");
    }
}
