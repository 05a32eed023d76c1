namespace Telbevex.Base.Business.Xer;

/// <summary>
/// Outcome of <see cref="XerProgressExport.Apply"/>: the patched document plus the join report.
/// <see cref="UnmatchedAe"/> holds register codes the target schedule does not know about — the
/// contractor must see what the delivery says and what is missing from their project.
/// </summary>
public sealed record XerProgressExportResult(
    XerDocument Document,
    IReadOnlyList<string> Matched,
    IReadOnlyList<string> UnmatchedP6,
    IReadOnlyList<string> UnmatchedAe,
    IReadOnlyList<XerProgressRow> Rows);
