/*
 * Checks that each small stored setting survives a write and a read, and fixes what blank,
 * repeated, unknown or malformed stored text reads back as. Each test passes literal strings
 * straight to the static parsers and formatters, so no state is shared between them.
 */
using Telbevex.Base.Business;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.Base.ViewModels.ProjectSelection;
using Xunit;

namespace Telbevex.Tests.Base;

/// <summary>The small stored settings: written out, read back, and what a stale or hand-edited
/// value reads as.</summary>
public class SettingsHelpersTests
{
    [Fact]
    public void Open_folders_are_kept_in_page_order_and_only_real_keys_come_back()
    {
        // The input order is dates, nope, activity, dates. The expected text drops the unknown key
        // and the repeat and still lists activity first, so the output order is not taken from the
        // input.
        Assert.Equal("activity,dates", SpreadsheetGeneralFolders.SerialiseOpen(new[] { "dates", "nope", "activity", "dates" }));
        // Parsing trims each part and ignores case, so Activity and activity collapse to one key.
        // It also skips empty and unknown parts. The OrderBy is there because the returned order
        // is not asserted.
        Assert.Equal(new[] { "activity", "dates" },
            SpreadsheetGeneralFolders.ParseOpen(" dates,,Activity, activity ,gone").OrderBy(k => k));
        Assert.Empty(SpreadsheetGeneralFolders.ParseOpen(null));
    }

    [Fact]
    public void Last_selection_round_trips()
    {
        var last = new LastSelection(12, 3, 7);
        Assert.Equal("12|3|7", last.Format());
        Assert.Equal(last, LastSelection.Parse(last.Format()));
        // An unreadable second part zeroes that part and everything after it, so 12|x gives (12,
        // 0, 0). Text of only blanks gives None.
        Assert.Equal(new LastSelection(12, 0, 0), LastSelection.Parse("12|x"));
        Assert.Equal(LastSelection.None, LastSelection.Parse(" "));
    }

    [Fact]
    public void Type_filter_reads_its_two_attributes()
    {
        // Mode 2.5 reads as 2, which is AllExcept. The id list drops the blank, the non-number,
        // the repeated 3 and the negative, leaving 3,5.
        var f = PivotTreeTypeFilter.Parse("2.5", "3, ,x,3,5,-1");
        Assert.Equal(PivotTreeTypeFilter.Modes.AllExcept, f.Mode);
        Assert.Equal("3,5", f.IdsValue);
        Assert.Equal(2d, f.ModeValue);

        // A mode that isn't 1 or 2, or an empty list, is no filter at all.
        Assert.False(PivotTreeTypeFilter.Parse("3", "1").IsActive);
        Assert.False(PivotTreeTypeFilter.Parse("1", " , ").IsActive);
        Assert.Equal("", PivotTreeTypeFilter.Parse("1", "").IdsValue);
    }

    [Fact]
    public void State_names_export_and_import()
    {
        var text = ActivityStateNamesJson.Serialise(new[] { new ActivityStateName(2, "Doing", null) });
        var back = ActivityStateNamesJson.Parse(text)!;
        Assert.Equal((2, "Doing", ""), (back[0].Index, back[0].Name, back[0].Description));

        var mixed = ActivityStateNamesJson.Parse(
            "{\"kind\":\"ActivityExchange.ActivityStateNames\",\"states\":[{\"index\":0},{\"index\":\"3\"},{\"index\":4,\"name\":\" A \"},{\"index\":4,\"name\":\"B\"}]}")!;
        Assert.Equal(new[] { (4, "A") }, mixed.Select(s => (s.Index, s.Name)));

        Assert.Null(ActivityStateNamesJson.Parse("[1,2]"));
        // The kind is matched with its case, so the same kind in lowercase reads as null.
        Assert.Null(ActivityStateNamesJson.Parse("{\"kind\":\"activityexchange.activitystatenames\",\"states\":[{\"index\":1}]}"));
        Assert.Null(ActivityStateNamesJson.Parse("{\"kind\":\"ActivityExchange.ActivityStateNames\",\"states\":[]}"));
    }
}
