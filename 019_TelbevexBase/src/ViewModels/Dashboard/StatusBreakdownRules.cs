using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbevex.Base.Business;

namespace Telbevex.Base.ViewModels.Dashboard;

/// <summary>
/// Pure policy for the status breakdown panel -- no framework types, so every rule is testable
/// without a GUI.
/// </summary>
public static class StatusBreakdownRules
{
    /// <summary>How faintly everything except the picked state is drawn.</summary>
    public const double DimmedOpacity = 0.2;

    /// <summary>The legend's milder dimming, so state names stay readable.</summary>
    public const double DimmedLegendOpacity = 0.4;

    /// <summary>Below this width the donut views stack vertically instead of sitting side by side.</summary>
    public const double StackBelowWidth = 760;

    public static string Count(int count) => count.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>What share of a total one state's count is, rounded for display: "&lt;1%" rather
    /// than "0%" for a real small share, and "&gt;99%" rather than "100%" below a full total.</summary>
    public static string Percent(int part, int total)
    {
        if (total <= 0 || part <= 0) return "0%";
        if (part >= total) return "100%";
        // Example: 1 of 300 gives 0.33, which shows "<1%", and 299 of 300 gives 99.67, which shows
        // ">99%".
        int p = (int)Math.Round(100.0 * part / total, MidpointRounding.AwayFromZero);
        if (p == 0) return "<1%";
        if (p == 100) return ">99%";
        return $"{p}%";
    }

    /// <summary>Every state's share of the summed total for the legend, by the largest-remainder
    /// method so the shares add up to 100.
    /// </summary>
    public static List<string> LegendPercents(IReadOnlyList<int> counts)
    {
        // Negative counts pass through to LargestRemainder as they are.
        var percents = LargestRemainder.Percentages(counts.Select(c => (double)c).ToList());
        var labels = new List<string>(counts.Count);
        for (int i = 0; i < counts.Count; i++)
            labels.Add(counts[i] > 0 && percents[i] == 0 ? "<1%" : $"{percents[i]}%");
        return labels;
    }

    /// <summary>One folder's bar, relative to the single largest folder being listed.
    /// 0 for an empty folder or when there is no largest total.</summary>
    public static double BarFraction(int folderTotal, int largestFolderTotal) =>
        folderTotal <= 0 || largestFolderTotal <= 0 ? 0 : Math.Min(1, (double)folderTotal / largestFolderTotal);

    /// <summary>The index of the bucket that includes the done state (7). <see
    /// langword="null"/> when there is no such bucket or no bucket list.</summary>
    public static int? DoneBucketIndex(IEnumerable<ActivityStateForAppScope>? buckets) =>
        buckets?.FirstOrDefault(b => b.included_states != null && b.included_states.Contains(7))?.index;

    /// <summary>Clicking a state's legend chip: the same chip again clears the pick; any other state
    /// becomes the pick.</summary>
    public static int? NextPick(int? picked, int clicked) => picked == clicked ? null : clicked;

    /// <summary>
    /// Nothing is dimmed until a pick exists.
    /// </summary>
    public static bool IsDimmed(int? picked, int bucketIndex) => picked is not null && picked != bucketIndex;

    /// <summary>Which state the percent column reads: a pick takes precedence, otherwise
    /// the done bucket.</summary>
    public static int? PercentColumnBucket(int? picked, int? doneBucket) => picked ?? doneBucket;

    /// <summary>The grouping column's header -- "By " and the level caption, or "By folder" without one.</summary>
    public static string GroupHeader(string? levelCaption) =>
        string.IsNullOrWhiteSpace(levelCaption) ? "By folder" : "By " + levelCaption.Trim();

    /// <summary>The bar column's header -- the picked state's own name, or "By state" without a pick.</summary>
    public static string BarHeader(string? pickedState) =>
        string.IsNullOrWhiteSpace(pickedState) ? "By state" : pickedState.Trim() + " picked out";

    /// <summary>The percent column's header: "Share" with a pick, otherwise "% " and the done state's
    /// name, and empty when neither is known.
    /// </summary>
    public static string PercentHeader(string? pickedState, string? doneState)
    {
        if (!string.IsNullOrWhiteSpace(pickedState)) return "Share";
        if (!string.IsNullOrWhiteSpace(doneState)) return "% " + doneState.Trim();
        return "";
    }

    /// <summary>One segment's hover text -- the state and its count in the
    /// <see cref="Count"/> style.</summary>
    public static string SegmentToolTip(string? state, int count) => state?.Trim() + ": " + Count(count);

    /// <summary>The donut's centre -- the total, or the picked state's own count with
    /// its name beneath once a pick exists.</summary>
    public static (string Value, string Caption) Centre(int total, string? pickedState, int pickedCount) =>
        string.IsNullOrWhiteSpace(pickedState)
            ? (Count(total), "activities")
            : (Count(pickedCount), pickedState!.Trim());

    /// <summary>One bucket's arc within the donut, in degrees from the start of the ring in
    /// bucket order. Zero-count buckets draw nothing.</summary>
    public readonly record struct Slice(int Position, double StartDegrees, double SweepDegrees);

    public static List<Slice> DonutSlices(IReadOnlyList<int> counts)
    {
        var slices = new List<Slice>();
        // Negative counts are excluded from the total as well as from the slices, so the sweeps
        // always sum to 360.
        double total = counts.Where(c => c > 0).Sum(c => (double)c);
        if (total <= 0) return slices;
        double start = 0;
        for (int i = 0; i < counts.Count; i++)
        {
            if (counts[i] <= 0) continue;
            // Example: counts 1, 0 and 3 give slices at 0° sweeping 90° and at 90° sweeping 270°.
            // Position keeps the original index 2.
            double sweep = 360.0 * counts[i] / total;
            slices.Add(new Slice(i, start, sweep));
            start += sweep;
        }
        return slices;
    }

    /// <summary>Whether the donut views should stack vertically at this card width.</summary>
    public static bool StackBelow(double cardWidth) => cardWidth > 0 && cardWidth < StackBelowWidth;
}
