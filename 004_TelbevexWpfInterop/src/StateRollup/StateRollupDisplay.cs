using System.Windows;
using System.Windows.Media;

namespace Telbevex.WpfInterop.StateRollup
{
    using Telbevex.Base.ViewModels.Pivot;

    /// <summary>
    /// WPF materialization of the framework-free rollup primitives - the
    /// <see cref="System.Windows.Media.Brush"/> stacked bar and the compact
    /// count-badge text.
    /// </summary>
    public static class StateRollupDisplay
    {
        /// <summary>
        /// Stacked horizontal bar: two stops per slice, at the slice's start
        /// and end. Null when the rollup is empty; frozen, safe to share
        /// across nodes/rows.
        /// </summary>
        public static Brush BuildBrush(StateRollup rollup)
        {
            // An empty rollup gives a null brush, so the bar stays unpainted.
            if (rollup.Total == 0) { return null; }

            var linearBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5)
            };

            foreach (var slice in rollup.Slices)
            {
                var color = Color.FromRgb(slice.Scope.colorR, slice.Scope.colorG, slice.Scope.colorB);
                // Both stops of a slice share one colour, so each slice is a solid band with a
                // hard edge. Example: slices 0–0.25 and 0.25–1 give a quarter-width band followed
                // by three quarters.
                linearBrush.GradientStops.Add(new GradientStop(color, slice.Start));
                linearBrush.GradientStops.Add(new GradientStop(color, slice.End));
            }

            // A frozen brush is immutable and can be used across threads, so one instance can
            // serve many rows.
            linearBrush.Freeze();
            return linearBrush;
        }

        /// <summary>
        /// Rolls up the grouped state counts and returns the brush plus the
        /// total as count-badge text (empty when there is nothing to count).
        /// </summary>
        public static (Brush brush, string countText) BuildFromGrouped(
            System.Collections.Generic.IEnumerable<Telbevex.Base.ActivityStateForAppScope> groupedStateCounts)
        {
            var rollup = PivotNodeDisplay.Rollup(groupedStateCounts);
            // "N0" adds group separators with no decimals under the current culture, for example
            // 12345 becomes "12,345" in en-US.
            return (BuildBrush(rollup), rollup.Total > 0 ? rollup.Total.ToString("N0") : string.Empty);
        }

        /// <summary>
        /// Converts a dictionary keyed by state id (1 to 18) into a positional
        /// list of 18 entries, indexed by state id - 1, zero meaning absent.
        /// </summary>
        public static System.Collections.Generic.List<int> PositionalFromStateDictionary(
            System.Collections.Generic.IReadOnlyDictionary<int, int> stateCounts)
        {
            // Always 18 entries, all zero, even when the input is null.
            var result = new System.Collections.Generic.List<int>(new int[18]);
            if (stateCounts == null) { return result; }
            foreach (var kvp in stateCounts)
            {
                // Out-of-range ids are dropped.
                if (kvp.Key >= 1 && kvp.Key <= 18) { result[kvp.Key - 1] = kvp.Value; }
            }
            return result;
        }
    }
}
