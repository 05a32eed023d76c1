using System;
using System.Globalization;

namespace Telbevex.Base.ViewModels.Dashboard;

/// <summary>
/// Pure presentation sizing for the Status tab. Framework-free so we can test the
/// two-column breakpoint and card count without a GUI.
/// </summary>
public static class StatusTabLayoutRules
{
    /// <summary>Below this width the list and Recent Activity stack instead of sitting side by side.</summary>
    public const double SplitBelowWidth = 1100;
    /// <summary>Minimum width that is useful for one Status list card.</summary>
    public const double ListCardMinWidth = 380;
    /// <summary>Horizontal and vertical gap used by the card grid.</summary>
    public const double CardGap = 10;
    /// <summary>Recent Activity's useful minimum height.</summary>
    public const double FeedMinHeight = 300;
    /// <summary>Recent Activity's minimum height once the layout has stacked vertically.</summary>
    public const double FeedStackedHeight = 520;

    /// <summary>Whether the two halves should stack instead of splitting horizontally.</summary>
    public static bool StackBelow(double areaWidth) =>
        areaWidth > 0 && !double.IsInfinity(areaWidth) && areaWidth < SplitBelowWidth;

    /// <summary>
    /// Computes a pixel-stable wrap-grid column count. Returning one item per row for unavailable or
    /// too-narrow widths avoids zero/negative column expressions during early layout and makes
    /// narrow/mobile rendering natural.
    /// </summary>
    public static int Columns(double width, double minItemWidth = ListCardMinWidth, double gap = CardGap)
    {
        // An unmeasured, infinite or zero width, or an unusable item width, gives one column.
        if (double.IsNaN(width) || double.IsInfinity(width) || width <= 0 || minItemWidth <= 0)
            return 1;

        gap = Math.Max(0, gap);
        // Adding one gap to the width accounts for n columns needing only n-1 gaps. For example,
        // width 770 gives (780)/(390), which is 2 columns.
        int columns = (int)Math.Floor((width + gap) / (minItemWidth + gap));
        return Math.Max(1, columns);
    }

    /// <summary>The width each grid item receives after the gaps between all columns are removed.</summary>
    public static double ItemWidth(double width, int columns, double gap = CardGap)
    {
        columns = Math.Max(1, columns);
        // Clamped at 0 so that too many columns for the width never give a negative width.
        return Math.Max(0, (width - Math.Max(0, gap) * (columns - 1)) / columns);
    }

    /// <summary>Due-date text, with the year shown only when it differs from today's.</summary>
    public static string DueText(DateTime? due, DateTime today)
    {
        // A default date counts as no due date.
        if (due is not { } when || when == default)
            return string.Empty;

        string format = when.Year == today.Year ? "d MMM" : "d MMM yyyy";
        // Uses invariant culture, so month names don't follow the machine's locale.
        return "Due " + when.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>Highlights dates before today, ignoring time-of-day.</summary>
    public static bool IsOverdue(DateTime? due, DateTime today)
    {
        // Compares dates only, so a due time earlier today is not overdue.
        return due is { } when && when != default && when.Date < today.Date;
    }
}
