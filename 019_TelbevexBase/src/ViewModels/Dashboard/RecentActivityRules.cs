using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telbevex.Base.ViewModels.Dashboard;

public static class RecentActivityRules
{
    public const int MaxEvents = 50;
    public const int EventsToLoad = 300;
    public const int MaxCommentLength = 200;
    public const double RowHeight = 44;
    public const double DayHeaderHeight = 28;
    public const double ListBottomPadding = 6;

    /// <summary>A run of events only counts as one stated import when they arrive this close together.</summary>
    public static readonly TimeSpan MaxBatchGap = TimeSpan.FromMinutes(5);

    /// <summary>The total a batch event states: "Imported 8 activities." -- the first such number.
    /// Zero for anything that states no such count, which therefore never joins with its neighbours.</summary>
    static readonly Regex StatedTotalRx = new(@"\b(\d[\d,]*)\s+activities\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Returns zero for a missing match or an unparsable number. A count beyond int range also
    /// fails TryParse and gives zero.
    /// </summary>
    public static int StatedTotal(string? sentence)
    {
        if (string.IsNullOrWhiteSpace(sentence)) return 0;
        Match m = StatedTotalRx.Match(sentence);
        return m.Success && int.TryParse(m.Groups[1].Value.Replace(",", ""), NumberStyles.None,
                   CultureInfo.InvariantCulture, out int n) ? n : 0;
    }

    /// <summary>Groups the jalnovik-first events into the batches to merge: run-adjacent events
    /// from the same actor with the same sentence, the same comment, within
    /// <see cref="MaxBatchGap"/> of the event before, whose combined ActivityCount still fits the
    /// total the sentence states.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<int>> JoinBatches(IReadOnlyList<FeedEventFacts> jalnovikFirst)
    {
        var batches = new List<IReadOnlyList<int>>();
        List<int>? current = null;
        int stated = 0, sum = 0;
        for (int i = 0; i < jalnovikFirst.Count; i++)
        {
            FeedEventFacts e = jalnovikFirst[i];
            bool join = false;
            if (current is not null)
            {
                // current is non-null from i = 1 onwards, so i - 1 is always a valid index here.
                FeedEventFacts prev = jalnovikFirst[i - 1];
                int total = StatedTotal(e.Sentence);
                // A stated total of 0 or 1 never joins, so sentences without a count always stand
                // alone.
                join = total > 1
                    && string.Equals(prev.Actor, e.Actor, StringComparison.Ordinal)
                    && string.Equals(prev.Sentence, e.Sentence, StringComparison.Ordinal)
                    && string.Equals(prev.Comment ?? "", e.Comment ?? "", StringComparison.Ordinal)
                    && prev.When is { } pw && e.When is { } ew && (pw - ew) <= MaxBatchGap
                    && sum + e.ActivityCount <= total;
            }
            // Every batch starts with one index, so no returned batch is ever empty.
            if (!join) { current = []; batches.Add(current); sum = 0; }
            current!.Add(i);
            sum += e.ActivityCount;
        }
        return batches;
    }

    /// <summary>The tooltip for opening all activities in a spreadsheet.</summary>
    public static string OpenInSpreadsheetTip(int count) =>
        $"Open {count} total activities in spreadsheet";

    /// <summary>"{count in scope} in this scope", shown only when narrowed; empty when the count
    /// is zero or covers the whole total.</summary>
    public static string ScopeNote(int inScope, int total) =>
        inScope > 0 && inScope < total
            ? $"{inScope.ToString("N0", CultureInfo.InvariantCulture)} in this scope" : string.Empty;

    /// <summary>One row's free-text comment, already double-quoted.
    /// Collapses internal newlines/consecutive whitespace to a single space and truncates at
    /// <see cref="MaxCommentLength"/>.
    /// </summary>
    public static string CommentText(string? comment)
    {
        if (string.IsNullOrWhiteSpace(comment)) return string.Empty;
        string flat = Regex.Replace(comment.Trim(), @"\s+", " ");
        // Cuts to 199 characters and appends an ellipsis, so the result stays within
        // MaxCommentLength.
        if (flat.Length > MaxCommentLength) flat = flat[..199].TrimEnd() + "…";
        return "“" + flat + "”";
    }

    /// <summary>
    /// How many event rows fit in <paramref name="listHeight"/> given where each one's day header falls
    /// (<paramref name="eventDays"/> is each event's day key, in list order), capped at
    /// <see cref="MaxEvents"/>. Can be zero when not even one row fits.
    /// </summary>
    public static int RowsThatFit(double listHeight, IReadOnlyList<string> eventDays)
    {
        // The bottom padding comes off first. Each day change costs an extra header, so one row on
        // a new day takes 72.
        double available = listHeight - ListBottomPadding;
        double used = 0;
        string? lastDay = null;
        int shown = 0;
        foreach (string day in eventDays)
        {
            if (shown == MaxEvents) break;
            double cost = RowHeight + (day == lastDay ? 0 : DayHeaderHeight);
            // Stops at the first row that doesn't fit, even if a later, cheaper same-day row
            // would.
            if (used + cost > available) break;
            used += cost;
            lastDay = day;
            shown++;
        }
        return shown;
    }

    /// <summary>
    /// The footer that says how many events are on screen.
    /// </summary>
    public static string Footer(int shown) =>
        shown <= 0 ? string.Empty
        : shown == 1 ? "Showing the latest event"
        : $"Showing the latest {shown.ToString("N0", CultureInfo.InvariantCulture)}";

    /// <summary>Splits a server sentence into its actor (bold) and the rest, on a word boundary. A
    /// sentence that is not led by its actor comes back whole and unbolded rather than cut mid-word.</summary>
    public static (string Actor, string Remainder) SplitActor(string? headline, string? actor)
    {
        headline ??= string.Empty;
        if (string.IsNullOrWhiteSpace(actor)) return (string.Empty, headline);
        string a = actor.Trim();
        // The actor matches case-insensitively, but the returned actor keeps the headline's own
        // casing.
        if (headline.Length < a.Length || !headline.StartsWith(a, StringComparison.OrdinalIgnoreCase))
            return (string.Empty, headline);
        // "Ann" must not bold the start of "Annabel"; an exact-length headline is all actor.
        if (headline.Length > a.Length && !char.IsWhiteSpace(headline[a.Length]))
            return (string.Empty, headline);
        return (headline[..a.Length], headline[a.Length..]);
    }
}
