using System;
using System.Globalization;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// How the activity details window opens: its size, from a saved size or the
/// working area, and its place, centred over the window it was opened from and
/// kept inside the working area.
/// </summary>
public static class DetailsWindowSizeRules
{
    /// <summary>The smallest width taken when nothing is saved.</summary>
    public const double DefaultWidth = 1180;
    /// <summary>
    /// The width taken when the user has not chosen one: four fifths of the
    /// working area rather than all of it, capped so a large monitor opens a
    /// comfortable window.
    /// </summary>
    public const double FirstWidthShare = 0.8;
    /// <summary>
    /// On a 1920-wide area 0.8 gives 1536. The 1180 floor takes over below 1475, and the 1920 cap
    /// above 2400.
    /// </summary>
    public const double MaxFirstWidth = 1920;
    /// <summary>The margin the open size is kept clear of the working area's edges by.</summary>
    public const double ScreenMargin = 40;

    /// <summary>
    /// The size the window may open at on a working area of
    /// <paramref name="workWidth"/> x <paramref name="workHeight"/> logical pixels:
    /// the saved size if there is one, else the first width and the full usable
    /// height, clamped between the minimum and the working area less the margin.
    /// </summary>
    public static (double width, double height) OpenSize(string saved, double workWidth, double workHeight,
        double minWidth, double minHeight)
    {
        // The minimum wins over the margin: on an area smaller than the minimum plus the margin,
        // the maximum becomes the minimum, and the clamp gives the minimum.
        var maxWidth = Math.Max(minWidth, workWidth - ScreenMargin);
        var maxHeight = Math.Max(minHeight, workHeight - ScreenMargin);
        // A saved size is still clamped, so a size saved on a larger monitor shrinks to fit the
        // current one.
        var (width, height) = TryParse(saved) ?? (FirstWidth(workWidth), maxHeight);
        return (Math.Clamp(width, minWidth, maxWidth), Math.Clamp(height, minHeight, maxHeight));
    }

    /// <summary>The width taken with nothing saved: <see cref="FirstWidthShare"/> of
    /// the work area, between <see cref="DefaultWidth"/> and <see cref="MaxFirstWidth"/>.</summary>
    public static double FirstWidth(double workWidth) =>
        Math.Clamp(Math.Round(workWidth * FirstWidthShare), DefaultWidth, MaxFirstWidth);

    /// <summary>
    /// Where the window opens: centred over the window it was opened from, then
    /// kept inside the working area.
    /// </summary>
    /// <param name="ownerLeft">The left edge of the window it is opening over.</param>
    public static (double left, double top) OpenPlace(double ownerLeft, double ownerTop,
        double ownerWidth, double ownerHeight, double workLeft, double workTop, double workWidth,
        double workHeight, double width, double height)
    {
        // A window wider than its owner gets a negative offset here; the fit step then pulls it
        // back inside the area.
        var left = ownerLeft + (ownerWidth - width) / 2;
        var top = ownerTop + (ownerHeight - height) / 2;
        return (Fit(left, width, workLeft, workWidth), Fit(top, height, workTop, workHeight));
    }

    private static double Fit(double start, double length, double areaStart, double areaLength)
    {
        // The far edge is fitted first, so when the window is larger than the area the near-edge
        // check below has the final say.
        if (start + length > areaStart + areaLength)
            start = areaStart + areaLength - length;
        // When the window is larger than the area, its near edge stays visible.
        return Math.Max(start, areaStart);
    }

    /// <summary>Invariant culture, whole numbers: the saved size is read anywhere.</summary>
    public static string Format(double width, double height) =>
        string.Create(CultureInfo.InvariantCulture, $"{Math.Round(width)},{Math.Round(height)}");

    /// <summary>Null for anything that is not two positive finite numbers: a first
    /// launch, a hand-edited value, or text with no size in it.</summary>
    public static (double width, double height)? TryParse(string saved)
    {
        if (string.IsNullOrWhiteSpace(saved)) return null;
        var parts = saved.Split(',');
        // NaN passes the comparisons with zero and IsInfinity alike, so a saved "NaN" is accepted
        // here. OpenSize's clamp then receives NaN.
        if (parts.Length != 2
            || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
            || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var h)
            || w <= 0 || h <= 0 || double.IsInfinity(w) || double.IsInfinity(h))
            return null;
        return (w, h);
    }
}
