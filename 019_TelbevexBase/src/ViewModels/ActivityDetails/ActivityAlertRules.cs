/*
 * Turns an integer alert bit field into flags, alert checks and display text for an activity's
 * alert panel. NeedsAlert and ClearAlertFlags share one mask, so the bits that raise an alert are
 * the same bits that clearing removes, and other bits survive. Review timestamps are stored as
 * ticks, and every tick-to-date conversion goes through Safe so out-of-range values clamp instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails;

public sealed record ActivityAlertFlags(
    bool IsModified,
    bool IsOrphaned,
    bool IsOutOfScope,
    bool IsNameChanged)
{
    /// <summary>
    /// A name change on its own does not make Any true; only the other three flags count.
    /// </summary>
    public bool Any => IsModified || IsOrphaned || IsOutOfScope;
}

public static class ActivityAlertRules
{
    /// <summary>
    /// Bit set tested by NeedsAlert and removed by ClearAlertFlags, so both always agree on which
    /// bits count.
    /// </summary>
    private const int AcknowledgeableMask = 22;

    public const string AcknowledgeSystemMessage = "Design changes have been acknowledged and the activity alert has been cleared.";

    public const string UnknownHistoryText = "Unknown history since last timestamp.";

    /// <summary>
    /// True when any bit of the mask is set, not all of them.
    /// </summary>
    public static bool NeedsAlert(int e) => (e & AcknowledgeableMask) != 0;

    public static ActivityAlertFlags Decompose(int e) => new(
        IsModified: Has(e, ActivityAlert.InfoFlag.Modified),
        IsOrphaned: Has(e, ActivityAlert.InfoFlag.Orphaned),
        IsOutOfScope: Has(e, ActivityAlert.InfoFlag.OutOfScope),
        IsNameChanged: Has(e, ActivityAlert.InfoFlag.NameChanged));

    /// <summary>
    /// Keeps every bit outside the mask; for example 31 &amp; ~22 gives 9.
    /// </summary>
    public static int ClearAlertFlags(int e) => e & ~AcknowledgeableMask;

    public static bool CanClearAlert(TelbevexConstants.TelbevexRoles role)
        => role == TelbevexConstants.TelbevexRoles.PC || role == TelbevexConstants.TelbevexRoles.PCA;

    /// <summary>
    /// Reads a stored double and truncates it to ticks; a null instance or a missing record both
    /// give 0, which LastAcknowledgedText reads as never acknowledged.
    /// </summary>
    public static long ReviewedAtTicks(ActivityInstance? ai)
        => (long)(ai?.GetSystemDataRec(5)?.vDouble() ?? 0.0);

    public static string LastAcknowledgedText(long reviewedAtTicks)
        => reviewedAtTicks <= 0 ? "Never acknowledged" : "Last acknowledged: "
            + Safe(reviewedAtTicks).ToLongDateString();

    public static long ReviewedAtTicksFrom(DateTime? externalLastModified)
        => externalLastModified?.Ticks ?? 0L;

    /// <summary>
    /// Produces one (long date, description) row per entry in the given order; with null or empty
    /// input it returns a single fallback row dated at sinceTicks, so callers never get an empty
    /// list.
    /// </summary>
    public static List<Tuple<string, string>> HistoryRows(
        IEnumerable<(DateTime date, string description)>? entries,
        long sinceTicks)
    {
        var rows = new List<Tuple<string, string>>();
        if (entries != null)
            foreach (var (date, description) in entries)
                rows.Add(new Tuple<string, string>(date.ToLongDateString(), description ?? string.Empty));

        if (rows.Count == 0)
            rows.Add(new Tuple<string, string>(ActivityAlertRules.Safe(sinceTicks).ToLongDateString(), ActivityAlertRules.UnknownHistoryText));

        return rows;
    }

    /// <summary>
    /// Clamps the ticks into the valid DateTime range, so negative or oversized stored values give
    /// a date instead of an exception.
    /// </summary>
    private static DateTime Safe(long ticks) => new(Math.Clamp(ticks, 0L, DateTime.MaxValue.Ticks));

    /// <summary>
    /// Needs every bit of the flag to be set, so a flag made of several bits only matches when all
    /// of them are present.
    /// </summary>
    private static bool Has(int e, ActivityAlert.InfoFlag flag) => (e & (int)flag) == (int)flag;
}
