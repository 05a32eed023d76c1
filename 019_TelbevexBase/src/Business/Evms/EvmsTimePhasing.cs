using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Business.Evms;

/// <summary>
/// Produces an <see cref="EvmsTimeSeries"/>: cumulative weekly planned value /
/// earned value / actual cost across the whole project.
///
/// <para>Pure, no IO. BCWS is spread from each activity's budget evenly across
/// the Monday-anchored weeks its date window touches; BCWP and ACWP arrive as
/// signed weekly deltas and are accumulated per week.</para>
/// </summary>
public static class EvmsTimePhasing {
   /// <summary>
   /// Monday-anchored week containing <paramref name="date"/>.
   /// </summary>
   public static DateOnly WeekOf(DateOnly date) =>
      date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

   /// <summary>
   /// Build the series through <paramref name="today"/>.
   ///
   /// <para>Null inputs are tolerated and treated as empty.</para>
   /// </summary>
   public static EvmsTimeSeries Build(
      IReadOnlyList<EvmsBcwsAnchor>? anchors,
      IReadOnlyList<EvmsWeeklyDelta>? bcwpDeltas,
      IReadOnlyList<EvmsWeeklyDelta>? acwpDeltas,
      DateOnly today) {
      // Null lists become empty, so the loops below need no null checks and an all-null call
      // returns an empty series.
      anchors ??= [];
      bcwpDeltas ??= [];
      acwpDeltas ??= [];

      // Example: a Sunday gives (0 + 6) % 7 = 6, so it steps back six days to the Monday, while a
      // Monday steps back zero days.
      var currentWeek = WeekOf(today);

      // Sane-date bound: dates before the floor or more than ten years past
      // today are treated as noise.
      var maxSaneDate = today.AddYears(10);
      // Both bounds are inclusive: the floor is MinSaneDate and the ceiling is exactly ten years
      // after today.
      bool IsSane(DateOnly d) => d >= MinSaneDate && d <= maxSaneDate;

      // BCWS: each activity's budget spread evenly across the weeks its
      // window touches, summed per week.
      var bcwsWeekly = new Dictionary<DateOnly, (double Hours, double Dollars)>();
      int scheduledCount = 0;
      int unscheduledCount = 0;
      double unscheduledBcwsHours = 0;
      double unscheduledBcwsDollars = 0;

      foreach (var a in anchors) {
         // An anchor with no positive budget in either unit is skipped, and it counts as neither
         // scheduled nor unscheduled.
         if (a.BcwsHours <= 0 && a.BcwsDollars <= 0)
            continue;

         // Both window ends must be sane dates to be used.
         var windowStart = a.WindowStart is { } s1 && IsSane(s1) ? s1 : (DateOnly?)null;
         var windowFinish = a.WindowFinish is { } f1 && IsSane(f1) ? f1 : (DateOnly?)null;

         // A sane start without a usable finish: rebuild the finish from the
         // window duration when that is plausible.
         if (windowStart is { } ws && windowFinish is null && a.WindowDurationDays is { } wd &&
            wd > 0 && wd < 3660) {
            // A fractional duration rounds up, so 2.5 days puts the finish 3 days after the start.
            // The rebuilt finish is not checked with IsSane.
            windowFinish = ws.AddDays((int)Math.Ceiling(wd));
         }

         // The due date is used only when the window cannot produce a valid span.
         var dueDate = a.DueDate is { } dd && IsSane(dd) ? dd : (DateOnly?)null;

         // A finish earlier than the start fails this test, and the anchor falls back to its due
         // date.
         if (windowStart is { } winStart && windowFinish is { } winFinish && winFinish >= winStart) {
            // Push the budget evenly onto every week the window touches.
            var spreadFirstWeek = WeekOf(winStart);
            var spreadLastWeek = WeekOf(winFinish);
            // Example: a window from a Wednesday to the Monday 12 days later touches 3 weeks, so
            // 300 hours becomes 100 per week.
            int spreadWeeks = (spreadLastWeek.DayNumber - spreadFirstWeek.DayNumber) / 7 + 1;
            var weeklyHours = a.BcwsHours / spreadWeeks;
            var weeklyDollars = a.BcwsDollars / spreadWeeks;

            for (var w = spreadFirstWeek; w <= spreadLastWeek; w = w.AddDays(7)) {
               AddToWeek(w, weeklyHours, weeklyDollars);
            }
            scheduledCount++;
         } else if (dueDate is { } d) {
            // With no window, the whole budget lands in the week of the due date.
            AddToWeek(WeekOf(d), a.BcwsHours, a.BcwsDollars);
            scheduledCount++;
         } else {
            // Nothing usable to date it on — counted as unscheduled rather
            // than guessed into a week.
            unscheduledCount++;
            unscheduledBcwsHours += a.BcwsHours;
            unscheduledBcwsDollars += a.BcwsDollars;
         }

         // For a new week, TryGetValue leaves cur as (0, 0), so the first add simply stores h and
         // d.
         void AddToWeek(DateOnly week, double h, double d) {
            bcwsWeekly.TryGetValue(week, out var cur);
            bcwsWeekly[week] = (cur.Hours + h, cur.Dollars + d);
         }
      }

      // Progress (BCWP) and actual cost (ACWP) already arrive as weekly
      // deltas, so they are only accumulated per week.
      var bcwpWeekly = Accrue(bcwpDeltas, IsSane, currentWeek);
      // Rows with an out-of-range date are not dropped. They are moved to the current week, so
      // their amounts still count.
      var acwpWeekly = Accrue(acwpDeltas, IsSane, currentWeek);

      // One grid spanning all three series, from the earliest week out to the
      // later of the last week with data and the current week.
      var weeks = bcwsWeekly.Keys.Concat(bcwpWeekly.Keys).Concat(acwpWeekly.Keys).ToList();
      // With no dated data, the unscheduled counts and budget are still returned, together with an
      // empty point list.
      if (weeks.Count == 0)
         return new EvmsTimeSeries([], scheduledCount, unscheduledCount, unscheduledBcwsHours, unscheduledBcwsDollars);

      var first = weeks.Min();
      var last = weeks.Max();
      // The grid is stretched to the current week, so the chart reaches today even when the data
      // stops earlier.
      if (currentWeek > last)
         last = currentWeek;

      var points = new List<EvmsTimePoint>();
      double cbH = 0, cbD = 0, cpH = 0, cpD = 0, caH = 0, caD = 0;

      // Every week in the span gets a point. Weeks with no data repeat the previous running
      // totals, and signed deltas can make a total fall.
      for (var w = first; w <= last; w = w.AddDays(7)) {
         if (bcwsWeekly.TryGetValue(w, out var b)) { cbH += b.Hours; cbD += b.Dollars; }
         if (bcwpWeekly.TryGetValue(w, out var p)) { cpH += p.Hours; cpD += p.Dollars; }
         if (acwpWeekly.TryGetValue(w, out var a)) { caH += a.Hours; caD += a.Dollars; }

         points.Add(new EvmsTimePoint(w, cbH, cbD, cpH, cpD, caH, caD));
      }

      return new EvmsTimeSeries(points, scheduledCount, unscheduledCount, unscheduledBcwsHours, unscheduledBcwsDollars);
   }

   /// <summary>
   /// Inclusive lower bound for dates accepted by IsSane.
   /// </summary>
   private static readonly DateOnly MinSaneDate = new(2000, 1, 1);

   /// <summary>
   /// Keyed accumulation of BCWP / ACWP weekly deltas: signed deltas summed per
   /// calendar week, with a row whose own date is not sane landing on
   /// <paramref name="fallback"/>.
   /// </summary>
   internal static Dictionary<DateOnly, (double Hours, double Dollars)>
      Accrue(IReadOnlyList<EvmsWeeklyDelta> src, Func<DateOnly, bool> sane, DateOnly fallback) {
      var weekly = new Dictionary<DateOnly, (double Hours, double Dollars)>();
      foreach (var d in src) {
         // Sane dates are normalised to their Monday, so rows dated inside the same week merge
         // into one entry.
         var week = sane(d.WeekStart) ? WeekOf(d.WeekStart) : fallback;
         weekly.TryGetValue(week, out var cur);
         weekly[week] = (cur.Hours + d.HoursDelta, cur.Dollars + d.DollarsDelta);
      }
      return weekly;
   }
}
