using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Search;
using Xunit;

namespace Telbevex.Tests.GeneralControls;

/// <summary>The rules that the desktop's general controls (quick search, pivot-tree list and
/// designer, activity template sections) run on, called the way those screens call them.</summary>
public class GeneralControlsRulesTests
{
    [Fact]
    public void Quick_search_shows_one_capped_group_and_says_how_many_were_found()
    {
        // QuickSearch_VM: components are the rows of class 9, taken through TakeGroup.
        var hits = Enumerable.Range(1, 250).Select(i => (B: i % 2 == 0 ? 9 : 10, Id: i)).ToList();
        var shown = QuickSearchCapRules.TakeGroup(hits.Where(h => h.B == 9), out int found);

        Assert.Equal(125, found);
        Assert.Equal(QuickSearchCapRules.PerGroupCap, shown.Count);
        Assert.Equal("Search query for 'pump' took 12 ms and found 125 components. The first 100 are shown; narrow the search to see the rest.",
            QuickSearchCapRules.StatusLine("pump", 12, shown.Count, found, "components", false));
        Assert.Equal("Search query for 'pump' took 3 ms and returned 5 components. The search stopped at 2,000 objects, so there may be more; narrow the search.",
            QuickSearchCapRules.StatusLine("pump", 3, 5, 5, "components", QuickSearchCapRules.SearchStoppedAtCap(2000)));
    }

    [Fact]
    public void Pivot_tree_list_badge_counts_only_problem_bits()
    {
        // ListItem_VM.SetConfigAlert: the pill colours from the problem bits, the tooltip names the pivot tree.
        int stale = (int)ConfigAlert.Flag.Stale;
        int hiddenOnly = (int)ConfigAlert.Flag.ScopeFolderMissing;

        Assert.True(ConfigAlert.HasProblem(stale | hiddenOnly));
        Assert.False(ConfigAlert.HasProblem(hiddenOnly));
        Assert.Equal(ConfigAlert.Flag.Stale, ConfigAlert.FromE(stale | hiddenOnly) & ConfigAlert.ComputedMask);

        string tip = ConfigAlert.ToolTip((int)ObjTypes.PivotTree, stale, "  line one \n\n line two ");
        Assert.Equal("This pivot tree has a problem\nline one\nline two", tip);
    }

    [Fact]
    public void Pasted_steps_make_one_new_pick_list_set_and_flag_repeats()
    {
        // TemplateSection paste: a pick-list step creates a new set carrying its choices.
        var answer = new PasteStepsRules.Answer(0, "", DataAtt.DataTypes.Boolean, "");
        var plan = PasteStepsRules.Map("Torque\t\t\tPick list\tlow; high\nValve\ntorque\n", answer,
            Array.Empty<PasteStepsRules.StepSet>(), new[] { "Valve" }, Array.Empty<string>());

        var set = Assert.Single(plan.NewSets, n => n.Kind == DataAtt.DataTypes.PickList);
        Assert.Equal("low;high", set.Choices);
        Assert.Equal(1, plan.Good);
        Assert.Equal(2, plan.Bad);
        Assert.Equal(PasteStepsRules.Repeats(1), plan.Rows[2].Problem);
    }
}
