namespace Telbevex.Base.Business;

/// <summary>
/// Humanise the gap between a date and now into the phrase a user actually reads on a
/// history line: "just now", "12 minutes ago", "2 days ago", "3 months ago". The exact
/// timestamp says precisely when something happened; this answers how long ago.
/// </summary>
public static class RelativeTime
{
    /// <summary>
    /// now is a parameter so a test can pin the answer; production leaves it to the clock.
    /// Returns "" for a null date so a row with no date column simply shows nothing extra.
    /// </summary>
    public static string Humanize(DateTime? then, DateTime? now = null)
    {
        if (then == null) return "";

        // The default is local time, so then should be local too. A future date gives a negative
        // gap and reads "just now".
        var gap = (now ?? DateTime.Now) - then.Value;

        if (gap.TotalMinutes < 1) return "just now";
        if (gap.TotalHours < 1) return Unit((int)gap.TotalMinutes, "minute");
        if (gap.TotalDays < 1) return Unit((int)gap.TotalHours, "hour");
        // Below thirty days it counts days; after that it counts 30-day months, so 45 days reads
        // "1 month ago".
        if (gap.TotalDays < 30) return Unit((int)gap.TotalDays, "day");
        // 364 days gives 12, so "12 months ago" shows just before "1 year ago".
        if (gap.TotalDays < 365) return Unit((int)(gap.TotalDays / 30), "month");
        return Unit((int)(gap.TotalDays / 365), "year");
    }

    // Singular without the plural "s": "1 minute ago".
    private static string Unit(int n, string unit) => n == 1 ? "1 " + unit + " ago" : $"{n} {unit}s ago";
}
