using System.Globalization;

namespace Telbevex.Base.Business.Xer;

// Write-back of work-package progress as a Primavera P6 XER. The delivery's own completion state
// patches the TASK records of the contractor's XER so P6 shows the same % complete and Actual
// Start/Finish the project record carries. Unknown tables and columns pass through untouched.
public static class XerProgressExport
{
    private const string P6Format = "yyyy-MM-dd HH:mm";

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static readonly string[] PatchedTaskFields =
        ["phys_complete_pct", "status_code", "act_start_date", "act_end_date", "remain_drtn_hr_cnt"];

    // Applies progress to the source document. A task is matched by its P6 code; tasks the
    // register does not cover keep their XER state and are reported — never fabricated. The
    // export's creation date (PROJECT.last_recalc_date and the ERMHDR header) is the register's
    // data date, the progress snapshot, never the export time.
    public static XerProgressExportResult Apply(
        XerDocument source,
        IReadOnlyList<WorkPackageProgress> progress,
        DateTime dataDate,
        XerProgressOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        progress ??= [];
        // By default task codes are compared ordinally and case-sensitively.
        options ??= new XerProgressOptions(false);
        var comparer = options.CaseInsensitiveTaskCode
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;

        var byCode = new Dictionary<string, WorkPackageProgress>(comparer);
        foreach (var item in progress)
        {
            if (!string.IsNullOrEmpty(item.TaskCode))
            {
                // TryAdd keeps the first register entry for a code; later entries with the same
                // code, under the chosen comparer, are ignored for patching but still produce CSV
                // rows.
                byCode.TryAdd(item.TaskCode, item);    // a duplicate WP code cannot double-patch a task
            }
        }

        var matchedCodes = new HashSet<string>(comparer);
        var matched = new List<string>();
        var patched = new List<XerTable>(source.Tables.Count);
        var unmatchedP6 = new List<string>();
        var unmatchedAe = new List<string>();
        var matchedNames = new Dictionary<string, string>(comparer);

        foreach (var table in source.Tables)
        {
            if (string.Equals(table.Name, "TASK", StringComparison.OrdinalIgnoreCase))
            {
                patched.Add(PatchTaskTable(table, byCode, matchedCodes, matched, unmatchedP6, matchedNames));
            }
            else if (string.Equals(table.Name, "PROJECT", StringComparison.OrdinalIgnoreCase))
            {
                patched.Add(PatchProjectTable(table, dataDate));
            }
            else
            {
                patched.Add(table);
            }
        }

        // Codes in the register the target schedule does not know about: the contractor must
        // see what the delivery says and what is missing from their project.
        foreach (var item in progress)
        {
            // This walks the raw list, not byCode, so an unmatched code that appears twice in the
            // register is reported twice.
            if (!string.IsNullOrEmpty(item.TaskCode) && !matchedCodes.Contains(item.TaskCode))
            {
                unmatchedAe.Add(item.TaskCode!);
            }
        }

        var rows = new List<XerProgressRow>(progress.Count);
        foreach (var item in progress)
        {
            // A matched task shows the name from the TASK table, looked up with the same comparer
            // used for matching; otherwise the register name is used.
            var taskName = item.TaskCode is not null && matchedNames.TryGetValue(item.TaskCode, out var name)
                ? name
                : item.Name;
            rows.Add(new XerProgressRow(item.TaskCode, taskName, item.ApprovedActivities,
                item.TotalActivities, item.PercentComplete, item.Status, item.ActualStart, item.ActualFinish));
        }

        var headerTable = source.FindTable("PROJECT");
        // The header date is stamped only when a PROJECT table with at least one row exists, which
        // matches when PatchProjectTable actually writes a date.
        var header = headerTable?.Rows is { Count: > 0 } ? PatchHeader(source.Header, dataDate) : source.Header;
        return new XerProgressExportResult(
            new XerDocument(header, patched, source.Findings),
            matched, unmatchedP6, unmatchedAe, rows);
    }

    // The row flagged export_flag=Y (the selected schedule version — there can be several:
    // baselines and what-if copies) carries the file's creation date; without a flagged row the
    // first row does. Only last_recalc_date is touched: no schedule date is recomputed, and every
    // other column round-trips verbatim.
    private static XerTable PatchProjectTable(XerTable table, DateTime dataDate)
    {
        if (table.Rows.Count == 0)
        {
            return table;
        }

        var selected = 0;
        // With a single row there is no choice to make, so the flag lookup is skipped and row 0 is
        // used.
        if (table.Rows.Count > 1)
        {
            for (var i = 0; i < table.Rows.Count; i++)
            {
                if (table.GetString(i, "export_flag") == "Y")    // P6's own Y/N flags
                {
                    selected = i;
                    break;
                }
            }
        }

        var fields = new List<string>(table.Fields);
        // If the column is absent it is appended to the field list, and every row is widened to
        // the new field count.
        var c = IndexOrAdd(fields, "last_recalc_date");
        var rows = new List<string[]>(table.Rows.Count);
        for (var i = 0; i < table.Rows.Count; i++)
        {
            var cells = Resize(table.Rows[i], fields.Count);
            if (i == selected)
            {
                cells[c] = dataDate.ToString(P6Format, Inv);
            }

            rows.Add(cells);
        }

        return new XerTable(table.Name, fields, rows);
    }

    // The header keeps every raw field and gets only the export date's day part: the header
    // carries no time.
    private static XerHeader PatchHeader(XerHeader header, DateTime dataDate)
    {
        var day = dataDate.Date.ToString("yyyy-MM-dd", Inv);
        var raw = new List<string>(header.RawFields);
        // The header date sits in raw field 1, so a short header is padded with empty fields until
        // that slot exists.
        while (raw.Count < 2)
        {
            raw.Add(string.Empty);
        }

        raw[1] = day;
        return new XerHeader(header.Version, XerReader.ParseDate(day), raw);
    }

    private static XerTable PatchTaskTable(
        XerTable table,
        IReadOnlyDictionary<string, WorkPackageProgress> byCode,
        HashSet<string> matchedCodes,
        List<string> matched,
        List<string> unmatchedP6,
        Dictionary<string, string> matchedNames)
    {
        var codeIndex = -1;
        for (var i = 0; i < table.Fields.Count; i++)
        {
            if (string.Equals(table.Fields[i], "task_code", StringComparison.OrdinalIgnoreCase))
            {
                codeIndex = i;
                break;
            }
        }

        // Without a task_code column nothing can match, so the TASK table passes through unchanged
        // and every register code ends up in UnmatchedAe.
        if (codeIndex < 0)
        {
            return table;
        }

        var fields = new List<string>(table.Fields);
        var pct = IndexOrAdd(fields, "phys_complete_pct");
        var status = IndexOrAdd(fields, "status_code");
        var actStart = IndexOrAdd(fields, "act_start_date");
        var actFinish = IndexOrAdd(fields, "act_end_date");
        var remain = IndexOrAdd(fields, "remain_drtn_hr_cnt");

        var rows = new List<string[]>(table.Rows.Count);
        for (var i = 0; i < table.Rows.Count; i++)
        {
            var code = table.GetString(i, "task_code");
            // Resize copies the row, so the source document's cells are never mutated. New columns
            // appended by IndexOrAdd start as null cells.
            var cells = Resize(table.Rows[i], fields.Count);
            // The HashSet add succeeds only for the first row with a given code, so a task_code
            // repeated in TASK is patched once and every later copy goes to unmatchedP6.
            if (code is not null && byCode.TryGetValue(code, out var item) && matchedCodes.Add(code))
            {
                matched.Add(code);                          // matched in document order, unique
                matchedNames[code] = table.GetString(i, "task_name");

                // "0.#" keeps at most one decimal, so 62.5 becomes "62.5" and 100 becomes "100".
                cells[pct] = item.PercentComplete.ToString("0.#", Inv);
                cells[status] = item.Status switch
                {
                    // P6's own status values
                    WorkPackageStatus.NotStarted => "TK_NotStart",
                    WorkPackageStatus.Active => "TK_Active",
                    WorkPackageStatus.Complete => "TK_Complete",
                    _ => cells[status],
                };
                if (item.ActualStart is { } actual)
                {
                    // 08:00 on the register's day
                    cells[actStart] = actual.Date.AddHours(8).ToString(P6Format, Inv);
                }

                // act_end_date rides with Complete: P6 reads a finished task from the date
                // together with its Complete status — never from the date alone
                if (item.Status == WorkPackageStatus.Complete && item.ActualFinish is { } finish)
                {
                    // The finish is stamped at 17:00 on the register's day, for example 2024-03-05
                    // becomes "2024-03-05 17:00".
                    cells[actFinish] = finish.Date.AddHours(17).ToString(P6Format, Inv);
                }

                // a complete task keeps no remaining work — arithmetic only, never a date
                if (table.GetDouble(i, "target_drtn_hr_cnt") is { } duration)
                {
                    // Remaining hours are the target duration scaled by the unfinished share. For
                    // example, 40 h at 25 % gives 40 × 0.75 = 30.0, and 100 % gives 0.0. Rows
                    // without a numeric target duration keep their existing value.
                    cells[remain] = Math.Round(duration * (1 - item.PercentComplete / 100), 1)
                        .ToString("0.0", Inv);
                }
            }
            else if (code is not null)
            {
                unmatchedP6.Add(code);                      // duplicates included, never deduplicated
            }

            rows.Add(cells);
        }

        return new XerTable(table.Name, fields, rows);
    }

    private static int IndexOrAdd(List<string> fields, string field)
    {
        for (var i = 0; i < fields.Count; i++)
        {
            if (string.Equals(fields[i], field, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        fields.Add(field);
        return fields.Count - 1;
    }

    private static string[] Resize(string[] row, int length)
    {
        if (row.Length == length)
        {
            return (string[])row.Clone();
        }

        var cells = new string[length];
        // A row longer than the field list is truncated, and a shorter one is padded with nulls.
        Array.Copy(row, cells, Math.Min(row.Length, length));
        return cells;
    }

    /// <summary>The progress rows as CSV.</summary>
    public static string ToCsv(XerProgressExportResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var sb = new System.Text.StringBuilder();
        // The column order here must stay aligned with the AppendRow call inside the loop.
        AppendRow(sb, "Activity ID", "Activity Name", "Physical % Complete", "Actual Start",
            "Actual Finish", "Approved", "Total", "Status");
        foreach (var row in result.Rows)
        {
            AppendRow(sb, Text(row.TaskCode), Text(row.TaskName), Pct(row.Percent), Date(row.ActualStart),
                Date(row.ActualFinish), row.Approved.ToString(Inv), row.Total.ToString(Inv),
                row.Status.ToString());
        }

        return sb.ToString();
    }

    // Spreadsheet-formula guard.
    private static string Text(string? cell)
        => string.IsNullOrEmpty(cell) ? string.Empty
            : cell[0] is '=' or '+' or '-' or '@' or '\t' or '\r' ? "'" + cell : cell;

    private static string Pct(double value) => value.ToString("0.#", Inv);
    private static string Date(DateTime? value) => value is { } date ? date.ToString("yyyy-MM-dd", Inv) : string.Empty;

    private static void AppendRow(System.Text.StringBuilder sb, params string[] cells)
    {
        for (var i = 0; i < cells.Length; i++)
        {
            if (i > 0)
            {
                sb.Append(',');
            }

            sb.Append(Quote(cells[i]));
        }

        sb.Append("\r\n");                                  // RFC 4180
    }

    /// <summary>
    /// A cell is wrapped in quotes only if it contains a comma, quote or line break, and inner
    /// quotes are doubled, so a"b becomes "a""b".
    /// </summary>
    private static string Quote(string? cell)
        => string.IsNullOrEmpty(cell) ? string.Empty
            : cell.Contains(',') || cell.Contains('"') || cell.Contains('\r') || cell.Contains('\n')
                ? "\"" + cell.Replace("\"", "\"\"") + "\""
                : cell;
}
