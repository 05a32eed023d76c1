/*
 * Checks that CriticalPath.Calculate ties two work packages by a finish-to-finish link, so they
 * end together and both are critical.
 */
using Telbevex.Base.Business;
using Xunit;
using static Telbevex.Base.Business.CriticalPath;

namespace Telbevex.Tests.Base;

/// <summary>The work-package schedule that dependency maps and the network map derive through CriticalPath.</summary>
public class CriticalPathTests
{
    [Fact]
    public void A_finish_to_finish_link_ties_the_finishes_and_leaves_the_pair_critical()
    {
        var monday = new DateTime(2026, 3, 2);
        var r = Calculate(
            new() { new WPScheduleInput(1, monday, 5), new WPScheduleInput(2, null, 3) },
            new() { new DependencyInput(1, 2, DependencyType.FinishToFinish, 0) });

        var a = r.Schedule.Single(s => s.Id == 1);
        var b = r.Schedule.Single(s => s.Id == 2);
        Assert.Equal(a.EarliestFinish, b.EarliestFinish);
        // Five days from Monday end on Friday, and three days ending Friday start on Wednesday,
        // two days after Monday.
        Assert.Equal(new DateTime(2026, 3, 4), b.EarliestStart);
        Assert.Equal(new[] { 1, 2 }, r.CriticalPathIds.OrderBy(i => i));
    }
}
