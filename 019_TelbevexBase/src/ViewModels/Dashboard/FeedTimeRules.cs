using System;

namespace Telbevex.Base.ViewModels.Dashboard;

/// <summary>
/// Recovers a feed event's instant in UTC and in local time, and turns local times into the short
/// age text and day-group labels shown next to events.
/// </summary>
public static class FeedTimeRules
{
    /// <summary>
    /// Recovers the UTC instant for one event. Uses the raw ticks in preference to the date-time,
    /// falling back to the latter only when the ticks are missing or out of range.
    /// <c>null</c> when neither is usable.
    /// </summary>
    public static DateTime? UtcWhen(long? changeTicks, DateTime? changeDateTime)
    {
        // Ticks win over the date-time; zero, negative or beyond DateTime.MaxValue ticks fall
        // through, since the DateTime constructor would throw on out-of-range ticks.
        if (changeTicks is > 0 && changeTicks <= DateTime.MaxValue.Ticks)
            return new DateTime(changeTicks.Value, DateTimeKind.Utc);
        // A default date-time counts as missing. Its value is relabelled as UTC without
        // conversion, whatever kind it arrived with.
        if (changeDateTime is { } converted && converted != default)
            return DateTime.SpecifyKind(converted, DateTimeKind.Utc);
        return null;
    }

    /// <summary>
    /// Converts <see cref="UtcWhen"/> to this machine's own local time.
    /// </summary>
    public static DateTime? LocalWhen(long? changeTicks, DateTime? changeDateTime) =>
        UtcWhen(changeTicks, changeDateTime) is { } utc ? utc.ToLocalTime() : null;

    /// <summary>
    /// A short, readable age: <c>"now"</c> under a minute old, <c>"6m"</c> /
    /// <c>"3h"</c> beneath a day, and a clock time (<c>"09:14"</c>) once that event is from any
    /// earlier day.
    /// </summary>
    public static string AgeText(DateTime? local, DateTime now)
    {
        if (local is not { } when) return string.Empty;
        // Any other calendar day shows a clock time, so a 23:50 event seen at 00:05 reads "23:50",
        // not "15m".
        if (when.Date != now.Date) return when.ToString("HH:mm");
        TimeSpan age = now - when;
        // A future time on the same day, such as from clock skew, shows the clock time rather than
        // a negative age.
        if (age < TimeSpan.Zero) return when.ToString("HH:mm");
        if (age.TotalMinutes < 1) return "now";
        // Truncates rather than rounds: 59.9 minutes reads "59m", and 90 minutes later reads "1h".
        if (age.TotalMinutes < 60) return $"{(int)age.TotalMinutes}m";
        return $"{(int)age.TotalHours}h";
    }

    /// <summary>
    /// Names the calendar day a local event time falls into, given the viewer's <paramref name="today"/>:
    /// "Today", "Yesterday", the weekday name within the last week, otherwise the date.
    /// </summary>
    public static string DayGroup(DateTime? local, DateTime today)
    {
        if (local is not { } when) return "Earlier";
        today = today.Date;
        if (when.Date == today) return "Today";
        if (when.Date == today.AddDays(-1)) return "Yesterday";
        // Seven days back or more falls to the date. Today minus 6 days still reads as a weekday.
        if ((today - when.Date).TotalDays < 7) return when.ToString("dddd");
        return when.Year != today.Year ? when.ToString("d MMMM yyyy") : when.ToString("d MMMM");
    }
}
