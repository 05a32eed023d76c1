/*
 * Counts weekdays between two timestamps by stepping forward one day at a time and skipping
 * Saturdays and Sundays.
 */
using System;

namespace Telbevex.Desktop.WBS.ProofCard;

internal static class GanttWorkingDays
{
    /// <summary>Working days (Mon-Fri) after start, up to and including end.</summary>
    public static double CountWorkingDaysBetween(DateTime start, DateTime end)
    {
        if (start >= end) return 0;
        var count = 0;
        var cur = start;
        // For example, Friday to the following Monday visits Saturday, Sunday and Monday, giving
        // 1.
        while (cur < end)
        {
            cur = cur.AddDays(1);
            if (cur.DayOfWeek != DayOfWeek.Saturday && cur.DayOfWeek != DayOfWeek.Sunday) count++;
        }
        return count;
    }
}
