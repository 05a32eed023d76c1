using System.Collections.Generic;

namespace Telbevex.Base.Business.Evms;

/// <summary>
/// The project-level time-phased EVM series: cumulative weekly BCWS / BCWP /
/// ACWP rolled up across every activity.
///
/// <para><paramref name="Points"/> runs from the earliest week with data out to
/// at least the current week. <paramref name="UnscheduledBcwsHours"/> /
/// <paramref name="UnscheduledBcwsDollars"/> is the BCWS budget on activities
/// that could not be dated, kept apart from the weekly points.</para>
///
/// <para>Pure data, no behaviour.</para>
/// </summary>
public sealed record EvmsTimeSeries(
   IReadOnlyList<EvmsTimePoint> Points,
   int ScheduledCount,
   int UnscheduledCount,
   double UnscheduledBcwsHours,
   double UnscheduledBcwsDollars) {
}
