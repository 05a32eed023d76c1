using System;
using System.Collections.Generic;
using System.Linq;
using static Telbevex.Base.Objects.ActivityInstance;
using static Telbevex.Base.Objects.UserDrivenEvent;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>One named step on the summary window's state path.</summary>
public sealed class ChangeLogPathStep
{
    public ChangeLogPathStep(string name, HistoryIconSlot slot, string dateText)
    {
        Name = name;
        Slot = slot;
        DateText = dateText;
    }

    public string Name { get; }
    public HistoryIconSlot Slot { get; }
    public string DateText { get; }
    public bool IsFirst { get; set; }
    public bool ShowLineBefore => !IsFirst;
    public bool IsCurrent { get; set; }
}

/// <summary>
/// The activity's full change log in the horizontal timeline shape. This file
/// orders the entries for the rail, paths the state steps for the summary window,
/// and holds the timestamp and bulk vocabulary the two share.
///
/// Entries implement <see cref="IChangeLogEntry"/>, so the arrangement, pathing and
/// state classification run once over the activity's own rows.
/// </summary>
public static class ChangeLogTimeline
{
    /// <summary>At most this many state steps on the summary path.</summary>
    public const int MaxPathSteps = 6;

    /// <summary>Set the arrangement flags the header bar rides on (entries are
    /// ordered old → new, first and last are the container edges).</summary>
    public static void Arrange(IReadOnlyList<IChangeLogEntry> rows)
    {
        for (var i = 0; i < rows.Count; i++)
        {
            // These flags are set from list position alone, so rows must already be ordered old to
            // new before this runs.
            rows[i].IsFirstInLog = i == 0;
            rows[i].IsLastInLog = i == rows.Count - 1;
            // The day header compares local calendar dates, so two entries on the same day share
            // one header.
            rows[i].ShowDayHeader = i == 0 || rows[i - 1].LocalWhen.Date != rows[i].LocalWhen.Date;
        }
    }

    /// <summary>
    /// The summary window's state path: each state change as a bordered step,
    /// chronologically left to right, named by the state's short name. Capped at
    /// the most recent steps.
    /// </summary>
    public static List<ChangeLogPathStep> BuildPath(IEnumerable<IChangeLogEntry> rows,
        int maxSteps = MaxPathSteps)
    {
        var path = new List<ChangeLogPathStep>();
        // Consecutive repeats of the same state carry no information.
        var lastStateIndex = int.MinValue;
        // The order is by time, not by input order. OrderBy is stable, so entries with the same
        // time keep their input order.
        foreach (var row in rows.Where(r => r.IsStateChange).OrderBy(r => r.LocalWhen))
        {
            var before = row.BeforeSlot?.State;
            // A before state is added only when it differs from the last step, so a chain of moves
            // such as A→B, B→C gives A, B, C rather than A, B, B, C. A before state that is not
            // the last step, which happens after a gap, is still added.
            if (before != null && before.index != lastStateIndex)
            {
                // Before steps have no date; only the state reached is dated, by the entry that
                // reached it.
                path.Add(new ChangeLogPathStep(before.short_name, row.BeforeSlot, ""));
                lastStateIndex = before.index;
            }
            var after = row.AfterSlot?.State;
            if (after != null && after.index != lastStateIndex)
            {
                path.Add(new ChangeLogPathStep(after.short_name, row.AfterSlot, StepDateText(row.LocalWhen)));
                lastStateIndex = after.index;
            }
        }
        // Keeps the jalnovik steps. For example, 9 steps with a cap of 6 drops the first 3, and the
        // first one kept then becomes IsFirst.
        if (path.Count > maxSteps) path = path.Skip(path.Count - maxSteps).ToList();
        for (var i = 0; i < path.Count; i++)
        {
            path[i].IsFirst = i == 0;
            path[i].IsCurrent = i == path.Count - 1;
        }
        return path;
    }

    /// <summary>Whether a receipt is a state change: a person's edit of no kind or
    /// a state-change kind, onto a bucket other than the one it left.</summary>
    public static bool IsStateChange(int userTelbevexId, Category category,
        int stateBefore, int stateAfter, Func<State, ActivityStateForAppScope> bucketFor)
    {
        // System-authored receipts never count, whatever their states.
        if (HistoryIcons.IsSystemAuthor(userTelbevexId)) return false;
        switch (category)
        {
            case Category.None:
            case Category.UserChangingState:
                if (stateBefore == stateAfter) return false;
                var b = Bucket(stateAfter, bucketFor);
                // Two different states that share a bucket index do not count as a change. A
                // before state of 0 has no bucket, so any bucketed target counts.
                return b != null && Bucket(stateBefore, bucketFor)?.index != b.index;
            default:
                return false;
        }
    }

    /// <summary>The App_Scope bucket a workflow state decodes to, or null for
    /// state 0.</summary>
    public static ActivityStateForAppScope Bucket(int state, Func<State, ActivityStateForAppScope> bucketFor) =>
        state == 0 ? null : bucketFor((State)state);

    /// <summary>"h:mm tt" in local time.</summary>
    public static string ShortTime(DateTime local) => local.ToString("h:mm tt");

    /// <summary>"Monday 8 September 2025" for the day header.</summary>
    public static string DayText(DateTime local) => local.ToString("dddd d MMMM yyyy");

    /// <summary>"8 Sep 2025" for a path step; time lives on the rail event.</summary>
    public static string StepDateText(DateTime local) => local.ToString("d MMM yyyy");

    /// <summary>The number of OTHER activities the same save changed. Empty when
    /// the event acted on this activity alone.</summary>
    public static string BulkText(int activityCount) =>
        activityCount <= 1 ? ""
        : $"Done together with {activityCount - 1} other activit"
          + (activityCount - 1 == 1 ? "y." : "ies.");

    /// <summary>The link that opens every activity the save changed; empty for one.</summary>
    public static string BulkLinkText(int activityCount) =>
        activityCount > 1 ? $"Open all {activityCount}" : "";

    /// <summary>The rail's "Ref {id}" text. Empty for events without an id.</summary>
    public static string RefText(int receiptId) =>
        receiptId != 0 ? $"Ref {receiptId}" : "";

    /// <summary>Who was notified, from "address|display name" tokens: the display
    /// name where there is one, else the address, each once.</summary>
    public static string NotifiedText(IEnumerable<string> emailTokens)
    {
        if (emailTokens == null) return "";
        var names = new List<string>();
        foreach (var token in emailTokens)
        {
            if (string.IsNullOrWhiteSpace(token)) continue;
            // Only the first bar splits the token, so a display name may itself hold bars.
            var bar = token.IndexOf('|');
            var address = (bar >= 0 ? token[..bar] : token).Trim();
            var display = bar >= 0 ? token[(bar + 1)..].Trim() : "";
            var name = display.Length > 0 ? display : address;
            // Names are compared without regard to case, and the first spelling seen is kept.
            if (name.Length > 0 && !names.Contains(name, StringComparer.OrdinalIgnoreCase))
                names.Add(name);
        }
        return names.Count == 0 ? "" : "Notified: " + string.Join(", ", names);
    }
}
