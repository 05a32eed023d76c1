namespace Telbevex.Base.Business.Xer;

/// <summary>
/// Reconciles an XER schedule against AE schedule items by task code. Takes a
/// <see cref="XerSchedule"/> and a list of AE schedule items, returns a pure result.
/// </summary>
public static class XerCompare
{
    public static XerCompareResult Run(XerSchedule xer, IReadOnlyList<AeScheduleItem> aeItems)
    {
        aeItems ??= [];

        // First AE item wins for a duplicate key; later duplicates never match and are reported as
        // AE-only.
        var aeByKey = new Dictionary<string, AeScheduleItem>(StringComparer.Ordinal);
        foreach (var item in aeItems)
            if (item is not null && !string.IsNullOrEmpty(item.Key))
                aeByKey.TryAdd(item.Key, item);

        var matched = new List<XerCompareMatch>();
        // Reference equality so AE items with equal values stay distinct; an unmatched duplicate
        // still lands in the AE-only list.
        var usedAe = new HashSet<AeScheduleItem>(ReferenceEqualityComparer.Instance);
        var xerOnly = new List<XerActivity>();
        var seenCodes = new HashSet<string>(StringComparer.Ordinal);

        foreach (var activity in xer.Activities)
        {
            // LOE / WBS-summary rows are excluded from reconciliation.
            if (activity.Type is XerActivityType.LevelOfEffort or XerActivityType.WbsSummary)
                continue;

            var code = activity.TaskCode;
            // A repeated task code matches only on its first activity; later ones fall to the
            // XER-only list, as do blank codes.
            if (!string.IsNullOrEmpty(code) && seenCodes.Add(code) && aeByKey.TryGetValue(code, out var ae))
            {
                usedAe.Add(ae);
                // Variance is XER minus AE in working days, so positive means the XER date is
                // later; null when XER has no date.
                double? startVarianceDays = activity.PlannedStart is { } ps ? WorkingDaysBetween(ae.Start, ps) : null;
                double? finishVarianceDays = activity.PlannedFinish is { } pf ? WorkingDaysBetween(ae.Finish, pf) : null;
                // Null when XER carries no critical flag, rather than treating the missing flag as
                // false.
                bool? criticalChanged = activity.IsCritical is { } xerCrit ? xerCrit != ae.IsCritical : null;
                matched.Add(new XerCompareMatch(code, activity, ae, startVarianceDays, finishVarianceDays, criticalChanged));
            }
            else
            {
                xerOnly.Add(activity);
            }
        }

        var aeOnly = new List<AeScheduleItem>();
        foreach (var item in aeItems)
            if (item is not null && !usedAe.Contains(item))
                aeOnly.Add(item);

        matched.Sort(static (a, b) => string.CompareOrdinal(a.Key, b.Key));
        // Task code alone can tie (duplicates, blanks), so task id makes the order deterministic.
        xerOnly.Sort(static (a, b) =>
        {
            var c = string.CompareOrdinal(a.TaskCode, b.TaskCode);
            return c != 0 ? c : a.TaskId.CompareTo(b.TaskId);
        });
        aeOnly.Sort(static (a, b) => string.CompareOrdinal(a.Key, b.Key));

        return new XerCompareResult(matched, xerOnly, aeOnly);
    }

    /// <summary>
    /// Matches a free-text label to a schedule's activity task codes: the whole trimmed label
    /// first, then each whitespace-separated token with surrounding punctuation removed.
    /// </summary>
    public static string? ExtractMatchKey(string? title, IReadOnlySet<string>? taskCodes)
    {
        if (string.IsNullOrWhiteSpace(title) || taskCodes is null || taskCodes.Count == 0)
            return null;

        var trimmed = title.Trim();
        if (taskCodes.Contains(trimmed))
            return trimmed;

        // A null separator array splits on any whitespace.
        foreach (var token in trimmed.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            var candidate = token.Trim('.', ',', ';', ':', '(', ')', '[', ']', '{', '}', '"', '\'');
            if (candidate.Length > 0 && taskCodes.Contains(candidate))
                return candidate;
        }

        return null;
    }

    /// <summary>
    /// Signed working-day span between two dates (7-day weeks, 5 working days each, remainder
    /// continued day-by-day skipping the weekend). Positive when <paramref name="to"/> is after
    /// <paramref name="from"/>; 0 for the same day.
    /// </summary>
    public static double WorkingDaysBetween(DateTime from, DateTime to)
    {
        var f = from.Date;
        var t = to.Date;
        // Swapping the arguments keeps the week arithmetic on a non-negative span.
        if (t < f)
            return -WorkingDaysBetween(t, f);

        int calendarDays = (int)(t - f).TotalDays;
        int fullWeeks = calendarDays / 7;
        int remainder = calendarDays % 7;

        int working = fullWeeks * 5;
        // Whole weeks each hold exactly five weekdays, so only the leftover days need a day-by-day
        // walk, counted from the day after the start.
        var cursor = f.AddDays(fullWeeks * 7);
        for (int i = 0; i < remainder; i++)
        {
            cursor = cursor.AddDays(1);
            var dow = cursor.DayOfWeek;
            if (dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                working++;
        }

        return working;
    }
}
