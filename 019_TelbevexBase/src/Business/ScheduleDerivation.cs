using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// Turns the estimated effort on each node of the customer's graph into a target
    /// schedule. The customer draws work-package dependencies in the Schedule Builder
    /// (GoJS) and then says “have them done by &lt;date&gt;”. Each node costs
    /// <c>ActivityCount × DaysPerActivity</c> (or its override, or 0 for a milestone);
    /// the critical-path engine turns those durations plus the dependencies into date
    /// windows walked out from the anchor, and the longest chain defines the finish.
    /// </summary>
    public static class ScheduleDerivation
    {
        /// <summary>
        /// A node's duration. A milestone is zero days; otherwise an explicit day count
        /// that is not negative wins; otherwise the derived
        /// <c>ceil(activities × days)</c>, never below one day.
        /// </summary>
        public static double DurationDaysFor(int activityCount, bool isMilestone, double daysPerActivity,
                                             double? explicitDurationDays = null)
        {
            // A milestone is zero even when it carries an explicit day count; the milestone flag
            // is checked first.
            if (isMilestone) return 0;
            // An explicit zero is kept as zero days, while a negative explicit value falls through
            // to the derived estimate.
            if (explicitDurationDays is { } days && days >= 0) return days;
            // Negative inputs clamp to zero before multiplying, and the result never drops below
            // one day. For example, 3 activities at 1.5 days give ceil(4.5) = 5, and 0 activities
            // give 1.
            return Math.Max(1, Math.Ceiling(Math.Max(0, activityCount) * Math.Max(0, daysPerActivity)));
        }

        /// <summary>
        /// Schedules the graph forward from <paramref name="anchor"/>. Returns one window
        /// per node in schedule order (earliest start first, then key). Nodes without a
        /// key or with a repeated key, edges naming an unknown node, and self-edges are
        /// ignored. A cycle or an otherwise unschedulable graph comes back as a
        /// <c>Result</c> whose <c>Ok</c> is false with the reason in <c>Error</c>.
        /// </summary>
        /// <remarks>
        /// A node's <c>ExplicitDurationDays</c> is a day count the node carries of its
        /// own; a null field keeps the derived <c>ceil(activities × days)</c>.
        /// </remarks>
        public static Result Derive(DateTime anchor, double daysPerActivity,
                                    IReadOnlyList<NodeInput>? nodes, IReadOnlyList<EdgeInput>? edges)
        {
            nodes ??= Array.Empty<NodeInput>();
            edges ??= Array.Empty<EdgeInput>();
            // This case is not a cycle, so HasCycle is false, but Ok is still false because the
            // message sits in Error.
            if (nodes.Count == 0) return new Result(Array.Empty<NodeWindow>(), false, "No nodes to schedule.");

            // Dense ids for the CPM engine; remember the key behind each one.
            var keyByIndex = new Dictionary<int, string>();
            var indexByKey = new Dictionary<string, int>();
            var wps        = new List<CriticalPath.WPScheduleInput>(nodes.Count);
            foreach (var n in nodes)
            {
                // The first node with a key wins and later repeats are skipped, so ids stay dense
                // from 0 and every id maps back to exactly one key.
                if (n is null || string.IsNullOrEmpty(n.Key) || indexByKey.ContainsKey(n.Key)) continue;
                var i = wps.Count;
                indexByKey[n.Key] = i;
                keyByIndex[i]     = n.Key;
                // Every node starts on the anchor's date with the time dropped; the dependencies
                // decide the actual starts.
                wps.Add(new CriticalPath.WPScheduleInput(i, anchor.Date,
                                                         DurationDaysFor(n.ActivityCount, n.IsMilestone, daysPerActivity, n.ExplicitDurationDays)));
            }

            var deps = new List<CriticalPath.DependencyInput>();
            foreach (var e in edges)
            {
                if (e is null) continue;
                // A null key becomes an empty string before the lookup, and an empty string never
                // matches because keyless nodes were skipped above.
                if (!indexByKey.TryGetValue(e.SourceKey ?? "", out var from)) continue;
                if (!indexByKey.TryGetValue(e.TargetKey ?? "", out var to))  continue;
                // A self-edge would show up as a one-node cycle, so it is dropped here rather than
                // failing the whole graph.
                if (from == to) continue;
                deps.Add(new CriticalPath.DependencyInput(from, to, e.Type, e.LagDays));
            }

            var res = CriticalPath.Calculate(wps, deps);
            // A cycle with no message still gets the reason "Cycle detected." An error without a
            // cycle keeps its own text.
            if (res.HasCycle || !string.IsNullOrEmpty(res.Error))
                return new Result(Array.Empty<NodeWindow>(), res.HasCycle, res.Error ?? "Cycle detected.");

            // s.Id is the dense index given above, so it indexes both keyByIndex and wps directly.
            var windows = res.Schedule
                .Select(s => new NodeWindow(
                    keyByIndex[s.Id], s.EarliestStart, s.EarliestFinish,
                    wps[s.Id].PlannedDurationDays, s.FloatDays, s.IsCritical))
                .OrderBy(w => w.Start).ThenBy(w => w.Key, StringComparer.Ordinal)
                .ToList();
            // Ordinal key order breaks ties among equal starts, so the output order does not
            // depend on culture.
            return new Result(windows, false, null);
        }

        /// <summary>
        /// The ticks of <paramref name="date"/>'s calendar day at midday UTC, so a
        /// read-back in any time zone lands inside the day the date is on.
        /// </summary>
        public static long DateAttTicks(DateTime date)
            => new DateTime(date.Year, date.Month, date.Day, 12, 0, 0, DateTimeKind.Utc).Ticks;

        /// <summary>One node's inputs. <c>ExplicitDurationDays</c> overrides the derived
        /// estimate when set; a null field keeps the derived estimate.</summary>
        public sealed record NodeInput(string Key, int ActivityCount, bool IsMilestone,
                                      double? ExplicitDurationDays = null);

        /// <summary>
        /// Lag is in whole days and is passed to the engine unchanged.
        /// </summary>
        public sealed record EdgeInput(string SourceKey, string TargetKey,
                                      CriticalPath.DependencyType Type, int LagDays);

        public sealed record NodeWindow(string Key, DateTime Start, DateTime Finish,
                                        double DurationDays, double FloatDays, bool IsCritical);

        public sealed record Result(IReadOnlyList<NodeWindow> Windows, bool HasCycle, string? Error)
        {
            /// <summary>
            /// Ok also requires at least one window, so a graph whose nodes all lacked keys is
            /// never Ok.
            /// </summary>
            public bool Ok => !HasCycle && string.IsNullOrEmpty(Error) && Windows.Count > 0;
        }
    }
}
