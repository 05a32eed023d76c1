/*
 * Tests for four pieces of logic, each built in memory with no shared state between tests. A saved
 * scope's system slots are read back into a pivot filter. The activity summary rules cover the
 * execution team, who may edit an ad hoc title, the first step when applying one, the name preview
 * and the last comment. A world object's location string is derived from its relationship tree. A
 * run plan is made for exporting several scopes.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Exporting;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dad;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.ActivityDetails;
using Xunit;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Tests.Base;

/// <summary>A saved scope read back into a pivot filter, the activity summary rules, and a world object's location from its relationships.</summary>
public class SavedScopeAndSummaryTests
{
    [Fact]
    public void Saved_scope_slots_fill_the_pivot_filter()
    {
        // AddEmptyDataRecs prepares the slot data records that the following lines write into
        // through DataRec.v.
        var scope = new SavedScope { B = PivotTreeFilter.Categories.HasAlerts, C = SavedScope.ScopeSource.PivotTree };
        scope.AddEmptyDataRecs();
        scope.SystemAtts[(int)SavedScope.SysAttIdx.ParentWhere].DataRec.v = "o.id in (1)";
        scope.SystemAtts[(int)SavedScope.SysAttIdx.GroupBy].DataRec.v = "att_5";
        // The assertion below expects [3, 7], so the empty entry and the non-numeric "x" are
        // dropped and the order of the rest is kept.
        scope.SystemAtts[(int)SavedScope.SysAttIdx.Activity_States].DataRec.v = "3,,7,x";
        scope.SystemAtts[(int)SavedScope.SysAttIdx.Param2].DataRec.v = "p2";
        // This slot holds an int rather than a string, and it comes back as filter.PivotTreeId.
        scope.SystemAtts[(int)SavedScope.SysAttIdx.PivotTree_Id].DataRec.v = 42;

        var filter = new PivotTreeFilter();
        filter.PopulateFromSavedScope(scope);

        Assert.Equal((PivotTreeFilter.Categories.HasAlerts, "o.id in (1)", "att_5", "p2", 42),
            (filter.Category, filter.parentWhere, filter.group_results_on_attribute, filter.param2, filter.PivotTreeId));
        Assert.Equal([3, 7], filter.VisibleActivityStates);
    }

    /// <summary>
    /// Builds an activity with one assignment per pair, where the parent is the assigned object and
    /// the required action is stored in rtB.
    /// </summary>
    static ActivityInstance WithAssignments(params (Obj parent, Rel_ActivityRuleset_Teams.enRequiredActions action)[] items)
    {
        var ai = new ActivityInstance { Assignments = [] };
        foreach (var (parent, action) in items)
            ai.Assignments.Add(new ActivityAssignmentAndPlan { Parent = parent, Assignment = new Rel_Team_ActivityInstance { rtB = action } });
        return ai;
    }

    [Fact]
    public void Adhoc_title_rules()
    {
        var checking = new Team { id = 5 };
        var exec = new Team { id = 9 };
        var ai = WithAssignments((checking, Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking), (exec, Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion));
        // The execution team is the parent whose assignment is ForCompletion; with only a
        // ForChecking assignment there is none, so the result is null.
        Assert.Same(exec, ActivitySummaryRules.ExecutionTeam(ai));
        Assert.Null(ActivitySummaryRules.ExecutionTeam(WithAssignments((checking, Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking))));

        // PC may edit even with user id 0 and no team. TL may edit only when its id matches the
        // execution team's id (9 passes, 5 fails). TM is refused even with a matching id.
        Assert.True(ActivitySummaryRules.CanEditAdhocName(TelbevexRoles.PC, 0, null));
        Assert.True(ActivitySummaryRules.CanEditAdhocName(TelbevexRoles.TL, 9, exec));
        Assert.False(ActivitySummaryRules.CanEditAdhocName(TelbevexRoles.TL, 5, exec));
        Assert.False(ActivitySummaryRules.CanEditAdhocName(TelbevexRoles.TM, 9, exec));

        // The three flag pairs map to three steps: (false, false) asks to confirm discarding,
        // (true, true) saves the page first, and (true, false) proceeds.
        Assert.Equal(ActivitySummaryRules.AdhocApplyStep.ConfirmDiscardingUnsavedChanges, ActivitySummaryRules.AdhocApplyFirstStep(false, false));
        Assert.Equal(ActivitySummaryRules.AdhocApplyStep.SavePageChanges, ActivitySummaryRules.AdhocApplyFirstStep(true, true));
        Assert.Equal(ActivitySummaryRules.AdhocApplyStep.Proceed, ActivitySummaryRules.AdhocApplyFirstStep(true, false));

        // The preview is the prefix, ": ", then the parent name and a space when the flag is true,
        // then the rest; with false the parent name is left out.
        Assert.Equal("Check: Pump 4 east side", ActivitySummaryRules.AdhocNamePreview("Check", true, "Pump 4", "east side"));
        Assert.Equal("Check: east side", ActivitySummaryRules.AdhocNamePreview("Check", false, "Pump 4", "east side"));
    }

    [Fact]
    public void Last_comment_is_the_latest_event_with_a_user_comment()
    {
        // The events are listed newest first, and the newest (300) has no comment, so it is passed
        // over.
        var events = new List<UserDrivenEvent>
        {
            new() { DateLastModifiedTicks = 300, UserTelbevex_id = 1 },
            new() { DateLastModifiedTicks = 200, UserTelbevex_id = 2, UserComment = "Valve replaced\r\nsee photo" },
            new() { DateLastModifiedTicks = 100, UserTelbevex_id = 1, UserComment = "older" },
        };
        // The lookup turns user id 2 into the author name. Line is the text before the first line
        // break, while FullText keeps the whole comment.
        var last = ActivitySummaryRules.LastComment(events, id => id == 2 ? "Ana" : "?");
        Assert.Equal(("Valve replaced", "Ana", "Valve replaced\r\nsee photo"), (last.Line, last.Author, last.FullText));
        // An empty event list gives null.
        Assert.Null(ActivitySummaryRules.LastComment([], id => ""));
    }

    [Fact]
    public void Location_comes_from_the_first_child_chain_without_the_object_itself()
    {
        // Tree from top to bottom: Location, then Site, then Building B, then Pump 4, the object
        // itself with id 30.
        var obj = new XObj { id = 30, D = "Pump 4" };
        var leaf = new Relationships_Item(obj, "", "");
        var building = new Relationships_Item(new XObj { id = 20, D = "Building B" }, "", "") { ChildNodes = [leaf] };
        var site = new Relationships_Item(new XObj { id = 10, D = "Site" }, "", "") { ChildNodes = [building] };
        var location = new Relationships_Item(new XObj { id = 1, D = "Location" }, "", "") { ChildNodes = [site] };
        var wrapper = new DadObjectWrapper { Obj = obj, Relationships = new Relationships(30) { TreeNodes = [location] } };

        wrapper.UpdateLocationTypeStrings(DbConnInfo.Category.DAD_v13);

        // The top node and the object's own node are dropped, and the names in between are joined
        // with " \ ".
        Assert.Equal("Site \\ Building B", obj.LocationString);
    }

    [Fact]
    public void Each_scope_pdfs_of_several_scopes_make_one_pdf_per_scope()
    {
        // Three scopes in spreadsheet format made as PDF with one file per scope plan a
        // PdfPerScope post-process and 3 files.
        var plan = ScopesRunRules.Plan(new(ScopesPick.Scopes, 3, ScopesFormatKind.Spreadsheet, 1, ScopesMake.Pdf, ScopesFiles.EachScope));

        Assert.Equal((ScopesPostProcess.PdfPerScope, 3), (plan.PostProcess, plan.Files));
    }
}
