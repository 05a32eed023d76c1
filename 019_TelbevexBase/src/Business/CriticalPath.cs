/*
 * Computes a critical-path schedule for work packages linked by dependencies, counting time in
 * working days (Monday to Friday). Calculate orders the packages topologically, runs a forward
 * pass for earliest dates and a backward pass for latest dates, then derives float and the
 * critical set. The constraint helpers translate each dependency type into a date on the other
 * package, and all date arithmetic goes through the public working-day helpers.
 */
namespace Telbevex.Base.Business;

/// <summary>
/// Pure CPM schedule computation over a linked set of work packages.
/// No database calls, WPF dependencies, or side effects.
/// </summary>
public static class CriticalPath
{
    // ---- Input/Output types ----

    public record WPScheduleInput(int Id, DateTime? PlannedStart, double PlannedDurationDays);

    /// <summary>
    /// LagDays is counted in working days and may be negative; a negative lag moves the constraint
    /// earlier.
    /// </summary>
    public record DependencyInput(int PredecessorId, int SuccessorId, DependencyType Type, int LagDays);

    /// <summary>
    /// FloatDays is the whole number of working days between EarliestStart and LatestStart, never
    /// negative; IsCritical is true when it is zero.
    /// </summary>
    public record WPScheduleResult(
        int Id,
        DateTime EarliestStart,
        DateTime EarliestFinish,
        DateTime LatestStart,
        DateTime LatestFinish,
        double FloatDays,
        bool IsCritical);

    /// <summary>
    /// On failure only Error (and HasCycle for a cycle) is set, leaving Schedule and
    /// CriticalPathIds empty.
    /// </summary>
    public class CriticalPathResult
    {
        public List<WPScheduleResult> Schedule { get; init; } = new();
        public List<int> CriticalPathIds { get; init; } = new();
        public bool HasCycle { get; init; }
        public string? Error { get; init; }
    }

    /// <summary>
    /// A type outside these four falls to the default arms of the constraint helpers, which treat
    /// it like FinishToStart with no lag.
    /// </summary>
    public enum DependencyType
    {
        FinishToStart = 1,
        StartToStart = 2,
        FinishToFinish = 3,
        StartToFinish = 4
    }

    // ---- CPM algorithm ----

    /// <summary>
    /// Computes the critical path for a set of work packages and their dependencies.
    /// Returns <see cref="CriticalPathResult.HasCycle"/> if a cycle is detected.
    /// </summary>
    public static CriticalPathResult Calculate(
        List<WPScheduleInput> workPackages,
        List<DependencyInput> dependencies)
    {
        if (workPackages is null || workPackages.Count == 0)
            return new CriticalPathResult { Error = "No work packages provided." };

        dependencies ??= [];

        var wpMap = new Dictionary<int, WPScheduleInput>();
        foreach (var wp in workPackages)
            wpMap[wp.Id] = wp;

        var outgoing = new Dictionary<int, List<DependencyInput>>();
        var incoming = new Dictionary<int, List<DependencyInput>>();

        foreach (var wp in workPackages)
        {
            outgoing[wp.Id] = new List<DependencyInput>();
            incoming[wp.Id] = new List<DependencyInput>();
        }

        foreach (var dep in dependencies)
        {
            // Dependencies naming an ID not in the input are dropped without error.
            if (wpMap.ContainsKey(dep.PredecessorId) && wpMap.ContainsKey(dep.SuccessorId))
            {
                outgoing[dep.PredecessorId].Add(dep);
                incoming[dep.SuccessorId].Add(dep);
            }
        }

        // Topological sort (Kahn's algorithm)
        var inDegree = new Dictionary<int, int>();
        foreach (var wp in workPackages)
            inDegree[wp.Id] = incoming[wp.Id].Count;

        // Kahn's algorithm: start from packages with no predecessors and release each successor
        // once all its predecessors have been placed.
        var queue = new Queue<int>();
        foreach (var (id, deg) in inDegree)
            if (deg == 0)
                queue.Enqueue(id);

        var sorted = new List<int>();
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            sorted.Add(id);
            foreach (var dep in outgoing[id])
            {
                inDegree[dep.SuccessorId]--;
                if (inDegree[dep.SuccessorId] == 0)
                    queue.Enqueue(dep.SuccessorId);
            }
        }

        // Leftover packages mean some in-degree never reached zero. The count is checked against
        // the input list, so duplicate IDs also make the counts differ and end here.
        if (sorted.Count != workPackages.Count)
            return new CriticalPathResult { HasCycle = true, Error = "Dependency cycle detected." };

        // Forward pass: compute earliest start/finish
        var overallStart = DateTime.MaxValue;
        // Project start is the earliest given PlannedStart, or today when none is set; it is used
        // only for packages with no predecessors and no own start.
        foreach (var wp in workPackages)
            if (wp.PlannedStart.HasValue && wp.PlannedStart.Value < overallStart)
                overallStart = wp.PlannedStart.Value;
        if (overallStart == DateTime.MaxValue)
            overallStart = DateTime.Today;

        var eS = new Dictionary<int, DateTime>();
        var eF = new Dictionary<int, DateTime>();

        foreach (var id in sorted)
        {
            var wp = wpMap[id];
            DateTime es;

            if (incoming[id].Count == 0)
            {
                es = wp.PlannedStart ?? overallStart;
                es = EnsureWorkingDay(es);
            }
            else
            {
                // The earliest start is the latest of all predecessor constraints.
                es = DateTime.MinValue;
                foreach (var dep in incoming[id])
                {
                    var constraint = GetForwardConstraint(eS[dep.PredecessorId], eF[dep.PredecessorId], dep.Type, dep.LagDays);
                    // For these types the constraint is a finish date, so the duration is taken
                    // off to turn it into a start.
                    if (dep.Type is DependencyType.FinishToFinish or DependencyType.StartToFinish)
                        constraint = SubtractWorkingDays(constraint, Math.Max(wp.PlannedDurationDays, 0));
                    if (constraint > es)
                        es = constraint;
                }
                es = EnsureWorkingDay(es);
            }

            eS[id] = es;
            // The finish counts working days after the start, so a 1-day package starting Friday
            // finishes the next Monday.
            eF[id] = AddWorkingDays(es, Math.Max(wp.PlannedDurationDays, 0));
        }

        // Backward pass: compute latest start/finish
        var lS = new Dictionary<int, DateTime>();
        var lF = new Dictionary<int, DateTime>();

        var maxEF = DateTime.MinValue;
        foreach (var (_, val) in eF)
            if (val > maxEF) maxEF = val;

        for (int i = sorted.Count - 1; i >= 0; i--)
        {
            var id = sorted[i];
            var wp = wpMap[id];
            DateTime lf;

            if (outgoing[id].Count == 0)
            {
                // Packages with no successors may finish as late as the project's last earliest
                // finish.
                lf = maxEF;
            }
            else
            {
                lf = DateTime.MaxValue;
                foreach (var dep in outgoing[id])
                {
                    var constraint = GetBackwardConstraint(lS[dep.SuccessorId], lF[dep.SuccessorId], dep.Type, dep.LagDays);
                    // For these types the constraint falls on this package's start, so the
                    // duration is added to turn it into a finish.
                    if (dep.Type is DependencyType.StartToStart or DependencyType.StartToFinish)
                        constraint = AddWorkingDays(constraint, Math.Max(wp.PlannedDurationDays, 0));
                    if (constraint < lf)
                        lf = constraint;
                }
            }

            lF[id] = lf;
            lS[id] = SubtractWorkingDays(lf, Math.Max(wp.PlannedDurationDays, 0));
        }

        // Build results
        var results = new List<WPScheduleResult>();
        var critical = new List<int>();

        foreach (var id in sorted)
        {
            var float_ = CountWorkingDaysBetween(eS[id], lS[id]);
            // The count is a whole number, so this means zero float, including when LatestStart
            // falls on or before EarliestStart.
            bool isCrit = float_ < 0.5;

            results.Add(new WPScheduleResult(id, eS[id], eF[id], lS[id], lF[id], float_, isCrit));
            if (isCrit)
                critical.Add(id);
        }

        return new CriticalPathResult { Schedule = results, CriticalPathIds = critical };
    }

    // ---- Dependency constraint helpers ----

    private static DateTime GetForwardConstraint(DateTime predES, DateTime predEF, DependencyType type, int lagDays)
    {
        // FinishToFinish and StartToFinish give a constraint on the successor's finish, which the
        // caller converts to a start. The lag is counted in working days.
        return type switch
        {
            DependencyType.FinishToStart => AddWorkingDays(predEF, lagDays),
            DependencyType.StartToStart => AddWorkingDays(predES, lagDays),
            DependencyType.FinishToFinish => AddWorkingDays(predEF, lagDays),
            DependencyType.StartToFinish => AddWorkingDays(predES, lagDays),
            _ => predEF
        };
    }

    /// <summary>
    /// Mirrors the forward helper: FinishToStart and StartToStart bound this package's finish by
    /// the successor's latest start minus the lag, while the finish-based types use the successor's
    /// latest finish; StartToStart and StartToFinish really bound this package's start, and the
    /// caller converts that bound.
    /// </summary>
    private static DateTime GetBackwardConstraint(DateTime succLS, DateTime succLF, DependencyType type, int lagDays)
    {
        return type switch
        {
            DependencyType.FinishToStart => SubtractWorkingDays(succLS, lagDays),
            DependencyType.StartToStart => SubtractWorkingDays(succLS, lagDays),
            DependencyType.FinishToFinish => SubtractWorkingDays(succLF, lagDays),
            DependencyType.StartToFinish => SubtractWorkingDays(succLF, lagDays),
            _ => succLS
        };
    }

    // ---- Working-day arithmetic (skips weekends) ----

    public static DateTime AddWorkingDays(DateTime start, double durationDays)
    {
        if (durationDays < 0) return SubtractWorkingDays(start, -durationDays);

        // Math.Round uses banker's rounding, so 2.5 days becomes 2 and 0.5 becomes 0, which
        // returns the start unchanged.
        var whole = (int)Math.Round(durationDays);
        if (whole == 0) return start;

        var result = start;
        int added = 0;
        while (added < whole)
        {
            // Steps a calendar day at a time and counts only weekdays, so the result always lands
            // on a working day when whole is at least 1.
            result = result.AddDays(1);
            if (IsWorkingDay(result)) added++;
        }
        return result;
    }

    public static DateTime SubtractWorkingDays(DateTime start, double durationDays)
    {
        if (durationDays < 0) return AddWorkingDays(start, -durationDays);

        var whole = (int)Math.Round(durationDays);
        // Rounds like AddWorkingDays; for example, subtracting 1 from Monday steps back over
        // Sunday and Saturday and returns Friday.
        if (whole <= 0) return start;

        var result = start;
        int removed = 0;
        while (removed < whole)
        {
            result = result.AddDays(-1);
            if (IsWorkingDay(result)) removed++;
        }
        return result;
    }

    public static double CountWorkingDaysBetween(DateTime start, DateTime end)
    {
        // Counts working days in the span after start up to and including end; for example, Friday
        // to the next Monday gives 1.
        if (start >= end) return 0;
        int count = 0;
        var d = start;
        while (d < end)
        {
            d = d.AddDays(1);
            if (IsWorkingDay(d)) count++;
        }
        return count;
    }

    public static bool IsWorkingDay(DateTime date)
    {
        return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
    }

    public static DateTime EnsureWorkingDay(DateTime date)
    {
        // Weekend dates roll forward, so a Saturday or Sunday becomes the following Monday.
        while (!IsWorkingDay(date))
            date = date.AddDays(1);
        return date;
    }
}
