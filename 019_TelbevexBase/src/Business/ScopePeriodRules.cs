using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The dateless questions the period control is judged by: which ranges
    /// a professional reaches for, what a range spans, and what label a chip goes by.
    /// </summary>
    /// <remarks>
    /// A calendar boundary is midnight, and a span is determined by its dates alone -
    /// the time of day <c>today</c> was captured at never changes a range.
    /// </remarks>
    public static class ScopePeriodRules
    {
        /// <summary>The periods the control offers.</summary>
        public enum Period { NextMonth, Next3Months, Next6Months, Next12Months,
                             /// <summary>
                             /// The order here is not the order shown in the control; All sets
                             /// that.
                             /// </summary>
                             LastMonth, Last3Months, SixMonthsEitherSide }

        /// <summary>Every period, in the order the control lists them.</summary>
        public static IReadOnlyList<(Period Id, string Label)> All { get; } = new (Period, string)[]
        {
            (Period.NextMonth,          "Next month"),
            (Period.Next3Months,        "Next 3 months"),
            (Period.Next6Months,        "Next 6 months"),
            (Period.Next12Months,       "Next 12 months"),
            (Period.LastMonth,          "Last month"),
            (Period.Last3Months,        "Last 3 months"),
            (Period.SixMonthsEitherSide, "6 months either side of today"),
        };

        /// <summary>
        /// This throws if a Period value has no entry in All, so every enum member needs a row.
        /// </summary>
        public static string Label(Period period) => All.First(p => p.Id == period).Label;

        /// <summary>
        /// The two midnights a period spans, counted on the calendar regardless of which
        /// instant <paramref name="today"/> was captured at.
        /// </summary>
        public static (DateTime from, DateTime to) Range(Period period, DateTime today)
        {
            // Dropping the time of day keeps the range the same whatever instant today was
            // captured at.
            var t = today.Date;
            return period switch
            {
                Period.NextMonth          => (t, t.AddMonths(1)),
                Period.Next3Months        => (t, t.AddMonths(3)),
                Period.Next6Months        => (t, t.AddMonths(6)),
                Period.Next12Months       => (t, t.AddMonths(12)),
                Period.LastMonth          => (t.AddMonths(-1), t),
                Period.Last3Months        => (t.AddMonths(-3), t),
                Period.SixMonthsEitherSide => (t.AddMonths(-6), t.AddMonths(6)),
                _ => throw new ArgumentOutOfRangeException(nameof(period), period, null),
            };
        }

        /// <summary>
        /// The period the scope currently spells out, if any - so the control can say
        /// which chip a scope equals. Matching is by calendar day.
        /// </summary>
        public static Period? Matching(DateTime? from, DateTime? to, DateTime today)
        {
            // A scope open on either side matches no chip.
            if (!from.HasValue || !to.HasValue) return null;
            foreach (var (period, _) in All)
            {
                // The first period in All whose dates match is returned, so if two ranges ever
                // coincided the earlier entry would win.
                var (f, t) = Range(period, today);
                // Only the dates are compared, so a scope carrying times of day still matches its
                // chip.
                if (f == from.Value.Date && t == to.Value.Date) return period;
            }
            return null;
        }
    }
}
