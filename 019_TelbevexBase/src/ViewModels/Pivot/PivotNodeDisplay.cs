using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Pivot
{
    /// <summary>
    /// How a tree node's things should read, kept free of the UI stack.
    /// </summary>
    public static class PivotNodeDisplay
    {
        /// <summary>
        /// Resolves the wording a state badge carries: the app-scoped list's own wording
        /// where it provides any, else the long-form standard description.
        /// </summary>
        public static string StateLabel(List<ActivityStateForAppScope> groupedStates, ActivityInstance.State state)
        {
            var bucket = groupedStates?.GetScopeForState(state);
            var label = bucket?.short_name;
            if (!string.IsNullOrEmpty(label))
                return label;
            return ActivityInstance.GetStateDescription(state) ?? string.Empty;
        }

        /// <summary>
        /// Rolls an activity-state summary up into its proportional buckets, ordered by
        /// bucket index. Slice boundaries are folded forward as a running total of the
        /// raw counts, capped at 1.
        /// </summary>
        public static StateRollup Rollup(IEnumerable<ActivityStateForAppScope> summary)
        {
            if (summary == null)
                return StateRollup.Empty;

            // Null buckets and buckets with no items are dropped before totalling, so an empty or
            // all-zero summary gives Empty and no slice has zero width.
            var buckets = summary.Where(s => s != null && s.itemCount > 0)
                .OrderBy(s => s.index)
                .ToList();
            var total = buckets.Sum(s => s.itemCount);
            if (total <= 0)
                return StateRollup.Empty;

            var slices = new List<StateRollupSlice>(buckets.Count);
            double running = 0;
            foreach (var bucket in buckets)
            {
                var start = running;
                // Each slice spans its share of the total; with counts 12 and 2 of 14 the slices
                // run 0 to 0.857 and 0.857 to 1.
                running += (double)bucket.itemCount / total;
                // Floating-point rounding can push the running total just past 1, so the end is
                // capped there.
                slices.Add(new StateRollupSlice(bucket, start, System.Math.Min(running, 1)));
            }
            return new StateRollup(slices, total);
        }

        /// <summary>
        /// Maps a bucket's colour onto the status brush key that stands in for it.
        /// Null where the colour has no matching status brush.
        /// </summary>
        public static string StatusBrushKey(ActivityStateForAppScope bucket)
        {
            if (bucket == null)
                return null;
            // Two colours can share one brush key; a colour outside this list maps to null and the
            // caller must handle that.
            if (Matches(bucket, ActivityStateForAppScope.gray) || Matches(bucket, ActivityStateForAppScope.slate))
                return "Status.Planned";
            if (Matches(bucket, ActivityStateForAppScope.dodger_blue))
                return "Status.InProgress";
            if (Matches(bucket, ActivityStateForAppScope.red) || Matches(bucket, ActivityStateForAppScope.dark_orange))
                return "Status.Exception";
            if (Matches(bucket, ActivityStateForAppScope.gold))
                return "Status.AwaitingSignOff";
            if (Matches(bucket, ActivityStateForAppScope.lime))
                return "Status.AwaitingFinal";
            if (Matches(bucket, ActivityStateForAppScope.dark_green))
                return "Status.Approved";
            if (Matches(bucket, ActivityStateForAppScope.black))
                return "Status.Deletion";
            return null;
        }

        /// <summary>
        /// Compares all three channels exactly, so a colour that is off by one in any channel finds
        /// no brush.
        /// </summary>
        static bool Matches(ActivityStateForAppScope bucket, System.Tuple<int, int, int> rgb)
            => bucket.colorR == rgb.Item1 && bucket.colorG == rgb.Item2 && bucket.colorB == rgb.Item3;

        /// <summary>How a set of state buckets reads in words, e.g. "14 activities: 12 planned, 2 exception".</summary>
        public static string RollupSummary(StateRollup rollup)
        {
            if (rollup == null || rollup.Total <= 0)
                return string.Empty;
            // Singular wording only at exactly one; larger counts get thousands separators.
            var total = rollup.Total == 1 ? "1 activity" : $"{rollup.Total:N0} activities";
            var parts = rollup.Slices.Select(s => $"{s.Scope.itemCount:N0} {s.Scope.short_name}");
            return $"{total}: {string.Join(", ", parts)}";
        }

        /// <summary>
        /// Returns the total row count when it exceeds a positive row cap; otherwise null.
        /// </summary>
        public static int? CappedTotal(int maxRows, int totalRows)
        {
            // A cap of zero or less means no cap, so null is returned however many rows there are.
            if (totalRows <= maxRows || maxRows <= 0)
                return null;
            return totalRows;
        }

        /// <summary>
        /// How a capped children list reads against the full count it came out of.
        /// </summary>
        public static string CapNotice(int shown, int total)
            => $"Showing {shown} of {total} activities — narrow your search to see the rest.";
    }
}
