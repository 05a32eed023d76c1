/*
 * Checks VersionCheck against the server's minimum. Figures are compared as numbers from the left,
 * and the first difference decides. A missing figure acts as zero. An unreadable side gives
 * UnableToCompare and does not ask for an update.
 */
using Telbevex.Base.Business;
using Xunit;
using static Telbevex.Base.Business.VersionCheck;

namespace Telbevex.Tests.Base;

/// <summary>The app version against the minimum the server accepts.</summary>
public class VersionCheckTests
{
    /// <summary>
    /// A lower first figure gives InvalidMajor, and a lower later figure gives InvalidMinor. In
    /// 2.0.10 against 2.1, the second figures decide (0 &lt; 1) before 10 is looked at.
    /// </summary>
    [Theory]
    [InlineData("2.0.9", "2.0.9.1", CheckResult.Valid)]
    [InlineData("2.1", "2.1.0", CheckResult.Valid)]
    [InlineData("2.0.10", "2.1", CheckResult.Valid)]
    [InlineData("2.1", "2.0.9", CheckResult.InvalidMinor)]
    [InlineData("2.0.9.1", "2.0.9", CheckResult.InvalidMinor)]
    [InlineData("2.0", "1.9.9", CheckResult.InvalidMajor)]
    public void Compares_figure_by_figure(string min, string app, CheckResult expected)
    {
        var check = new VersionCheck(min, app);
        Assert.Equal(expected, check.ResultValue);
        Assert.Equal(expected is CheckResult.InvalidMajor or CheckResult.InvalidMinor, check.IsUpdateRequired);
    }

    [Theory]
    [InlineData(null, "2.0")]
    [InlineData("2.0", "")]
    [InlineData("2.x", "2.0")]
    [InlineData("2.0", "-1.0")]
    [InlineData("2.0", "2. 0")]
    public void Unreadable_versions_do_not_demand_an_update(string min, string app)
    {
        var check = new VersionCheck(min, app);
        Assert.Equal(CheckResult.UnableToCompare, check.ResultValue);
        Assert.False(check.IsUpdateRequired);
    }
}
