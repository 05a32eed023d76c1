/*
 * Holds the records of a comparison between XER activities and schedule items (matched pairs with
 * their start and finish deltas, plus the items left unmatched on either side) and writes the
 * result as CSV. ToCsv emits a header row, then Matched, UnmatchedP6 and UnmatchedAE rows in that
 * order. Every row is thirteen cells wide, and cells that do not apply are left empty.
 */
using System.Globalization;
using System.Text;

namespace Telbevex.Base.Business.Xer;

public sealed record AeScheduleItem(
    string Key,
    string Title,
    DateTime Start,
    DateTime Finish,
    bool IsCritical);

/// <summary>
/// The deltas and the critical mismatch are nullable, and a null one is written as an empty cell in
/// the export.
/// </summary>
public sealed record XerCompareMatch(
    string Key,
    XerActivity Xer,
    AeScheduleItem Ae,
    double? DeltaStartDays,
    double? DeltaFinishDays,
    bool? CriticalMismatch);

public sealed record XerCompareResult(
    IReadOnlyList<XerCompareMatch> Matched,
    IReadOnlyList<XerActivity> UnmatchedXer,
    IReadOnlyList<AeScheduleItem> UnmatchedAe) {

    public string ToCsv() {
        var sb = new StringBuilder();
        AppendRow(sb, "Section", "Key", "P6Name", "P6Start", "P6Finish",
                  "AeTitle", "AeStart", "AeFinish", "DeltaStartDays", "DeltaFinishDays",
                  "P6Critical", "AeCritical", "CriticalMismatch");
        foreach (var m in Matched) {
            AppendRow(sb, "Matched", Text(m.Key), Text(m.Xer.Name),
                      Date(m.Xer.PlannedStart), Date(m.Xer.PlannedFinish),
                      Text(m.Ae.Title), Date(m.Ae.Start), Date(m.Ae.Finish),
                      Num(m.DeltaStartDays), Num(m.DeltaFinishDays),
                      Flag(m.Xer.IsCritical), Flag(m.Ae.IsCritical), Flag(m.CriticalMismatch));
        }
        // Unmatched XER rows are keyed by TaskCode and leave every schedule-item column empty.
        foreach (var x in UnmatchedXer)
            AppendRow(sb, "UnmatchedP6", Text(x.TaskCode), Text(x.Name),
                      Date(x.PlannedStart), Date(x.PlannedFinish),
                      "", "", "", "", "", Flag(x.IsCritical), "", "");
        foreach (var a in UnmatchedAe)
            AppendRow(sb, "UnmatchedAE", Text(a.Key), "",
                      "", "", Text(a.Title), Date(a.Start), Date(a.Finish), "", "",
                      "", Flag(a.IsCritical), "");
        return sb.ToString();
    }

    // A cell that opens with = + - @ TAB or CR could run as a formula when a spreadsheet opens the
    // file, so such a cell gets a leading quote.
    private static string Text(string cell) =>
        string.IsNullOrEmpty(cell) ? "" : cell[0] is '=' or '+' or '-' or '@' or '\t' or '\r' ? "'" + cell : cell;

    /// <summary>
    /// The invariant culture and fixed pattern keep dates independent of the machine's culture, and
    /// a null date gives an empty cell.
    /// </summary>
    private static string Date(DateTime? value) => value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
    /// <summary>
    /// The invariant culture keeps '.' as the decimal mark, so 1.5 cannot become 1,5 and split into
    /// two cells.
    /// </summary>
    private static string Num(double? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "";
    private static string Flag(bool? value) => value.HasValue ? (value.Value ? "True" : "False") : "";

    private static void AppendRow(StringBuilder sb, params string[] cells) {
        for (int i = 0; i < cells.Length; i++) {
            if (i > 0) sb.Append(',');
            sb.Append(Quote(cells[i]));
        }
        sb.Append("\r\n");
    }

    /// <summary>
    /// Wraps a cell in quotes only when it holds a comma, quote or line break, doubling any inner
    /// quotes, so a"b becomes "a""b".
    /// </summary>
    private static string Quote(string cell) =>
        string.IsNullOrEmpty(cell) ? "" :
        cell.Contains(',') || cell.Contains('"') || cell.Contains('\r') || cell.Contains('\n')
            ? "\"" + cell.Replace("\"", "\"\"") + "\""
            : cell;
}
