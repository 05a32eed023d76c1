/*
 * Each test gives an AeHarness a canned JSON reply per endpoint path, runs one tool through h.Run,
 * and checks the typed result. It then checks the request the harness recorded: path, raw query,
 * body, method and database target. h.Only returns the single request to a path, h.Requests lists
 * them all, and h.Log holds toasts, prompts and cache invalidations. h.Scope and h.Services are
 * set before the run where a tool reads the current role, pivot tree or a registered service. Team
 * 31 and user 5 appear in requests without coming from the inputs, so they come from the harness
 * session.
 */
using Telbevex.Base;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Attributes;
using Telbevex.L4.Toolbox.AE.Tools.Changesets;
using Telbevex.L4.Toolbox.AE.Tools.Dashboards;
using Telbevex.L4.Toolbox.AE.Tools.Deletions;
using Telbevex.L4.Toolbox.AE.Tools.Model;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.AE.Tools.Scopes;
using Telbevex.L4.Toolbox.AE.Tools.Search;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.L4.Toolbox.Core;
using Xunit;

namespace Telbevex.Tests.AeTools;

/// <summary>One test a job: each tool runs through the dispatcher and the AE pipeline to the listener.</summary>
public class AeToolJobsTests
{
    [Fact]
    public async Task Load_activity_reads_the_activity_and_its_last_modified_ticks_from_the_project_db()
    {
        using var h = new AeHarness();
        h.Answer("Activity/Loaded", "{\"activity\":{\"id\":42,\"a\":611,\"b\":1,\"c\":3,\"d\":\"Pour slab\",\"e\":0}}");
        h.Answer("Activity/LastModifiedTicks", "{\"ticks\":123456}");

        // The input asks for activity 42 only. The team id in the query comes from the harness.
        var r = await h.Run(new LoadFullActivityTool(), new LoadFullActivityInput(42, false));

        Assert.True(r.Success, r.UserMessage);
        Assert.Equal((42, "Pour slab", 123456L), (r.Value!.Activity.id, r.Value.Activity.D, r.Value.LastModifiedTicks!.Value));
        var loaded = h.Only("Activity/Loaded");
        Assert.Contains("activityId=42", loaded.RawQuery);
        Assert.Contains("teamId=31", loaded.RawQuery);
        // "V6" is the project database, shown here as the default target for this read.
        Assert.Equal("V6", loaded.DbTarget);
    }

    [Fact]
    public async Task Set_due_date_sends_the_ids_in_bands_of_500_and_sums_the_rows()
    {
        using var h = new AeHarness();
        h.Answer("Activity/SetDueDate", "{\"rowsAffected\":4}");

        // 501 ids give two bands: 500 ids, then [501]. Each reply reports 4 rows, so the summed
        // result is 8.
        var r = await h.Run(new SetActivityDueDateTool(), new SetActivityDueDateInput(Enumerable.Range(1, 501).ToList(), 31, 2025, 6, 30));

        Assert.Equal(8, r.Value);
        var sent = h.Requests.Where(q => q.Path == "/api/Activity/SetDueDate").ToList();
        Assert.Equal(2, sent.Count);
        Assert.Contains(sent, q => q.Body == "[501]");
        // The date parts go in the query on every band, not only on the first.
        Assert.All(sent, q => Assert.Contains("yy=2025&mm=6&dd=30", q.RawQuery));
    }

    [Fact]
    public async Task Search_activities_keeps_distinct_activities_and_the_uncapped_count()
    {
        using var h = new AeHarness();
        string act(int id) => $"{{\"activity\":{{\"id\":{id},\"a\":611,\"d\":\"A{id}\"}}}}";
        // Activity 1 comes back twice, and the uncapped total is 250.
        h.Answer("Activity/Search", $"{{\"activities\":[{act(1)},{act(2)},{act(1)}],\"totalRowsBeforeCap\":250}}");

        var r = await h.Run(new SearchActivitiesTool(), new SearchActivitiesInput(31, new List<int> { 3 }, "slab", 100));

        // The duplicate is dropped and the first-seen order is kept, giving [1, 2]. The count of
        // 250 is passed through unchanged even though only two activities return.
        Assert.Equal(new[] { 1, 2 }, r.Value!.Item1.Select(a => a.id));
        Assert.Equal(250, r.Value.Item2);
        Assert.Contains("\"searchText\":\"slab\"", h.Only("Activity/Search").Body);
    }

    [Fact]
    public async Task Pivot_folders_and_state_counts_are_read_from_the_temp_table()
    {
        using var h = new AeHarness();
        h.Answer("Pivot/Folders", "{\"folders\":[{\"attribValue\":\"North\",\"rulesetId\":12,\"seq\":1,\"level\":2,\"isFinalLevel\":true}]}");
        h.Answer("Pivot/StateCounts", "{\"rows\":[{\"attribValue\":\"North\",\"activityStateCounts\":[1,0,4]}]}");

        var folders = await h.Run(new GetPivotFoldersTool(), new GetPivotFoldersInput("#t1", 2, 1, 0));
        var counts = await h.Run(new GetPivotStateCountsTool(), new GetPivotStateCountsInput("#t1", new List<int> { 1, 3 }));

        var f = Assert.Single(folders.Value!);
        // attribValue becomes the folder's D, and rulesetId, level and isFinalLevel map to their
        // fields.
        Assert.Equal(("North", 12, 2, true), (f.D, f.Ruleset_id, f.Level, f.isFinalLevel));
        // The counts list is kept as sent, zero entries included.
        Assert.Equal(new List<int> { 1, 0, 4 }, Assert.Single(counts.Value!).Activity_State);
        Assert.Contains("\"tempTableRef\":\"#t1\"", h.Only("Pivot/Folders").Body);
        Assert.Contains("\"isFinalLevel\":true", h.Only("Pivot/Folders").Body);
    }

    [Fact]
    public async Task Wbs_folder_children_gives_folders_work_packages_and_rollups()
    {
        using var h = new AeHarness();
        h.Answer("Wbs/FolderChildren",
            "{\"folders\":[{\"id\":3,\"a\":606,\"d\":\"Civil\",\"hasChildren\":true}]," +
            "\"workPackages\":[{\"workPackage\":{\"id\":8,\"a\":616,\"d\":\"WP-8\"}}]," +
            "\"rollups\":[{\"workPackageId\":8,\"activityCount\":5,\"stateCounts\":[{\"state\":3,\"count\":2}]}]}");

        var r = await h.Run(new GetWbsFolderChildrenTool(), new GetWbsFolderChildrenInput(2));

        // One folder, one work package and one rollup, keyed by folder id and by work package id.
        Assert.Equal("Civil", Assert.Single(r.Value!.Folders).D);
        Assert.True(r.Value.FolderHasChildrenById[3]);
        Assert.Equal(8, Assert.Single(r.Value.WorkPackages).id);
        // For package 8 the rollup gives activityCount 5, and the entry for state 3 gives 2.
        Assert.Equal((5, 2), (r.Value.RollupByWorkPackageId[8].ActivityCount, r.Value.RollupByWorkPackageId[8].StateCounts[3]));
        Assert.Contains("folderId=2", h.Only("Wbs/FolderChildren").RawQuery);
    }

    [Fact]
    public async Task Wbs_folder_rollups_send_root_and_scope_and_show_the_scoped_counts()
    {
        using var h = new AeHarness();
        h.Answer("Wbs/FolderRollups", "{\"folders\":[{\"folderId\":3,\"parentId\":2,\"level\":1,\"hasChildren\":true,\"wpCount\":4," +
            "\"activityCount\":10,\"minPlannedStartTicks\":100,\"stateCounts\":[{\"state\":3,\"count\":6}]," +
            "\"scopeStateCounts\":[{\"state\":3,\"count\":2},{\"state\":4,\"count\":1}]}]}");

        var r = await h.Run(new GetWbsFolderRollupsTool(), new GetWbsFolderRollupsInput(2, "#scope"));

        var f = Assert.Single(r.Value!);
        // The reply has no name, so Name is "" rather than null.
        Assert.Equal((3, 2, "", 4, 100L), (f.FolderId, f.ParentId, f.Name, f.WpCount, f.MinPlannedStartTicks));
        // StateCounts[3] is the unscoped 6. The shown counts come from scopeStateCounts, so
        // ShownStateCounts[3] is 2 and ShownActivityCount is 2 + 1 = 3.
        Assert.Equal((6, 2, 3), (f.StateCounts[3], f.ShownStateCounts[3], f.ShownActivityCount));
        var sent = h.Only("Wbs/FolderRollups");
        Assert.Contains("rootId=2", sent.RawQuery);
        // The '#' of the scope table name is URL-encoded as %23 in the query.
        Assert.Contains("scopeTable=%23scope", sent.RawQuery);
        Assert.Equal("V6", sent.DbTarget);
    }

    [Fact]
    public async Task P6_import_preview_sends_the_plan_as_a_dry_run()
    {
        using var h = new AeHarness();
        h.Answer("Wbs/ImportP6Schedule", "{\"dryRun\":true,\"foldersInFile\":1,\"workPackagesInFile\":1,\"workPackagesCreated\":1,\"touchedWorkPackageIds\":[]}");
        var plan = new XerWbsImportPlan(new[] { new XerImportNode(1, 0, "Civil") },
            new[] { new XerImportTask("T100", "Dig", 1, new DateTime(2025, 3, 1), new DateTime(2025, 3, 9), 8) }, 0, 0, 0);

        // DryRun is passed through, so the reply only reports what would be created.
        var r = await h.Run(new ImportP6ScheduleTool(), new ImportP6ScheduleInput(plan, DryRun: true));

        Assert.True(r.Value!.DryRun);
        Assert.Equal(1, r.Value.WorkPackagesCreated);
        var sent = h.Only("Wbs/ImportP6Schedule");
        // Ignores case so that both "true" and "True" pass.
        Assert.Contains("dryRun=true", sent.RawQuery, StringComparison.OrdinalIgnoreCase);
        // The task's start date goes out as a date only, with no time part.
        Assert.Contains("\"start\":\"2025-03-01\"", sent.Body);
        Assert.Contains("\"taskCode\":\"T100\"", sent.Body);
    }

    [Fact]
    public async Task Inboxes_dashboard_turns_rows_into_activities_and_skips_other_types()
    {
        using var h = new AeHarness();
        h.Answer("Activity/Inboxes", "{\"inboxes\":[{\"activityStateForAppScopeIndex\":2,\"totalCount\":9,\"activities\":[" +
            "{\"id\":42,\"a\":611,\"b\":1,\"c\":3,\"d\":\"Pour slab\",\"e\":7},{\"id\":43,\"a\":606}]}]}");

        var r = await h.Run(new LoadInboxesTool(), new LoadInboxesInput(7, 31, true, false, new List<int> { 3 }, "#t", 0, 50));

        var inbox = Assert.Single(r.Value!);
        Assert.Equal((2, 9), (inbox.ActivityStateForAppScopeIndex, inbox.TotalCount));
        var ai = Assert.Single(inbox.Activities);
        // Only the first row becomes an ActivityInstance. Its "c" of 3 reads back as the
        // TM_DoneAndAwaitingCheckBy_TL state and its "e" as E.
        Assert.Equal((42, ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL, "Pour slab", 7), (ai.id, ai.C, ai.D, ai.E));
    }

    [Fact]
    public async Task Operations_dashboard_reads_kpis_and_aging_for_the_team()
    {
        using var h = new AeHarness();
        h.Answer("Operations/Dashboard", "{\"kpis\":{\"totalActivities\":20,\"overdueCount\":4},\"agingBuckets\":[{\"bucketOrder\":1,\"bucketLabel\":\"1-7 days\",\"activityCount\":3}]}");

        var r = await h.Run(new LoadOperationsDashboardTool(), new LoadOperationsDashboardInput("#t", 7, new Team { id = 31 }));

        // KPIs and aging buckets come from separate parts of the same reply.
        Assert.Equal((20, 4), (r.Value!.Kpis.TotalActivities, r.Value.Kpis.OverdueCount));
        Assert.Equal(("1-7 days", 3), (Assert.Single(r.Value.Aging).BucketLabel, r.Value.Aging[0].ActivityCount));
        // The reply has no forecast part, so ForecastDiagnostics stays null.
        Assert.Null(r.Value.ForecastDiagnostics);
        // The team passed in the input, id 31, is sent as teamAe.
        Assert.Contains("teamAe=31", h.Only("Operations/Dashboard").RawQuery);
    }

    [Fact]
    public async Task Evms_dashboard_reads_the_kpis()
    {
        using var h = new AeHarness();
        h.Answer("Evms/Dashboard", "{\"kpis\":{\"totalActivities\":12,\"bacHours\":40.5}}");

        var r = await h.Run(new LoadEvmsDashboardTool(), new LoadEvmsDashboardInput("#t"));

        Assert.Equal((12, 40.5), (r.Value!.Kpis.TotalActivities, r.Value.Kpis.BacHours));
        // With no rows in the reply, Rows is an empty list, not null.
        Assert.Empty(r.Value.Rows);
    }

    [Fact]
    public async Task Saved_scope_refresh_posts_the_scope_and_user_and_returns_the_state_counts()
    {
        using var h = new AeHarness();
        h.Answer("Pivot/RefreshSavedScopeStateCount", "{\"stateCount\":[2,0,5]}");

        var r = await h.Run(new RefreshSavedScopeStateCountTool(), new RefreshSavedScopeStateCountInput(17));

        Assert.Equal(new List<int> { 2, 0, 5 }, r.Value);
        var sent = h.Only("Pivot/RefreshSavedScopeStateCount");
        Assert.Contains("\"savedScopeId\":17", sent.Body);
        Assert.Contains("\"userTelbevexId\":5", sent.Body);
        // The scope id and the harness user id go in a POST body, not in the query.
        Assert.Equal("POST", sent.Method);
    }

    [Fact]
    public async Task Ruleset_run_posts_the_ruleset_and_refreshes_the_pivot_table()
    {
        using var h = new AeHarness();
        h.Answer("Ruleset/Run", "{\"summary\":\"3 activities raised\"}");

        var r = await h.Run(new RunRulesetTool(), new RunRulesetInput(12, "Weekly check"));

        // The result pairs success with the server's summary text.
        Assert.Equal(new RunRulesetResult(true, "3 activities raised"), r.Value);
        Assert.Contains("\"rulesetId\":12", h.Only("Ruleset/Run").Body);
        // A successful run logs a cache invalidation named by the tool id.
        Assert.Contains("invalidate ae.activities.run-ruleset", h.Log);
    }

    [Fact]
    public async Task Pivot_resync_and_cache_rebuild_that_the_server_reports_failed_are_failures()
    {
        using var h = new AeHarness();
        h.Answer("Ruleset/ResyncPivotTable", "{}", "{\"exceptionEncountered\":true,\"msgs\":[\"Resync timed out\"]}");
        h.Answer("Pivot/RebuildProjectCache", "{}", "{\"exceptionEncountered\":true,\"msgs\":[\"Rebuild timed out\"]}");

        var resync = await h.Run(new RefreshPivotTableTool(), new RefreshPivotTableInput());
        var rebuild = await h.Run(new BuildProjectPivotTableTool(), new BuildProjectPivotTableInput());

        // The reply sets exceptionEncountered, so both tools fail even though an answer arrived.
        // Their first message reaches UserMessage.
        Assert.False(resync.Success);
        Assert.Contains("Resync timed out", resync.UserMessage);
        Assert.False(rebuild.Success);
        Assert.Contains("Rebuild timed out", rebuild.UserMessage);
    }

    [Fact]
    public async Task Cascade_delete_preview_runs_unasked_and_returns_the_plan()
    {
        using var h = new AeHarness();
        h.Answer("Obj/CascadeDeletePreview", "{\"allowed\":true,\"objectsToDelete\":2,\"actions\":[{\"verb\":\"delete\",\"targetId\":8,\"typeName\":\"Work package\"}]}");

        var r = await h.Run(new CascadeDeletePreviewTool(), new CascadeDeleteInput(8, 1));

        Assert.True(r.Value!.Allowed);
        Assert.Equal(("delete", 8), (Assert.Single(r.Value.Actions).Verb, r.Value.Actions[0].TargetId));
        // The preview only reads, so the harness logs no confirmation prompt.
        Assert.DoesNotContain(h.Log, l => l.StartsWith("ask"));
        // The role from the input, 1, is sent in the query.
        Assert.Contains("role=1", h.Only("Obj/CascadeDeletePreview").RawQuery);
    }

    [Fact]
    public async Task Assign_to_me_sends_the_team_members_own_id_with_the_changeset()
    {
        using var h = new AeHarness();
        // The run is made as a team member, which is the role for assigning oneself.
        h.Scope.CurrentRole = TelbevexConstants.TelbevexRoles.TM;
        h.Answer("ChangeSet/Receive", "{}");

        var r = await h.Run(new UploadChangesetTool(), new UploadChangesetInput("Assigned", new List<ChangeSet> { new() { Activity_id = 42 } }, "Assigned themselves", "", null,
            ChangeSetPayload.enSpecialCircumstances.AddTeamMembers, TargetUserAeIds: new List<int> { 77 }));

        Assert.True(r.Success, r.UserMessage);
        // The changeset goes as JSON in the payloadJson query value. TargetUserAeIds is sent as
        // SpecialCircumstances_ids.
        Assert.Contains("\"SpecialCircumstances_ids\":[77]", h.Only("ChangeSet/Receive").Query["payloadJson"]);
    }

    [Fact]
    public async Task Picklist_requery_gets_each_attribute_with_its_world_object_link()
    {
        using var h = new AeHarness();
        h.Answer("Attribute/LinkedPicklist", "{\"rows\":[{\"parentAttribute\":{\"id\":3,\"a\":501,\"c\":7,\"d\":\"Room\",\"e\":3},\"childIds\":[4]}]}");
        h.Answer("Rel/ChildrenByParentBatch", "[{\"id\":9,\"parentId\":3,\"rtA\":71,\"rtB\":77}]");

        var r = await h.Run(new GetLinkedPicklistAttributesTool(), new GetLinkedPicklistAttributesInput());

        var item = Assert.Single(r.Value!);
        // The link row's rtB of 77 lands in idE of the typed link, which is attached as rel0.
        Assert.Equal(77, ((Telbevex.Base.Rel.Rel_Attribute_WorldObject)item.rel0).idE);
        // The related links are fetched in one batch for all parent attribute ids.
        Assert.Contains("\"parentIds\":[3]", h.Only("Rel/ChildrenByParentBatch").Body);
    }

    [Fact]
    public async Task Blobs_for_activities_come_with_their_file_extension_for_the_pdf_export()
    {
        using var h = new AeHarness();
        h.Answer("Activity/Blobs", "{\"blobs\":[{\"id\":70,\"a\":615,\"d\":\"Report\"}]}");
        // A second call reads system attributes for the blob, and its raw value "pdf" is what
        // IsPdf checks.
        h.Answer("Data/GetSystemAttsBatch", "[{\"objId\":70,\"systemAtts\":[{\"definition\":{\"id\":1104,\"dataKind\":1},\"dataRec\":{\"attId\":1104,\"objId\":70,\"rowId\":5,\"value\":{\"kind\":1,\"raw\":\"pdf\"}}}]}]");

        var r = await h.Run(new GetBlobsForActivitiesTool(), new GetBlobsForActivitiesInput(new List<int> { 42 }));

        Assert.True(Assert.Single(r.Value!).IsPdf());
        // The batch is made for the blob object type that the blobs reply carried.
        Assert.Contains("\"objTypeId\":615", h.Only("Data/GetSystemAttsBatch").Body);
    }

    [Fact]
    public async Task Saving_a_scope_creates_it_as_a_pivot_tree_scope()
    {
        using var h = new AeHarness();
        h.Scope.CurrentPivotTreeFilter = new Telbevex.Base.Objects.PivotTree.PivotTreeFilter();
        h.Scope.ScopedToPivotTree = new Telbevex.Base.Objects.PivotTree.PivotTree { id = 3, D = "By area" };
        // A do-nothing populator, so the saved scope holds only what the tool itself writes.
        h.Services.Register<Telbevex.L4.Toolbox.Core.ISavedScopePopulator>(new KeepScope());
        h.Answer("Obj/CreateWithAtts", "{\"id\":17}");
        // System attributes come back empty, and the link creation answers 1.
        h.Answer("Data/GetSystemAtts", "[]");
        h.Answer("PrimitivesRel/Create", "1");

        var r = await h.Run(new CreateSavedScopeTool(), new CreateSavedScopeInput(4, true));

        Assert.Equal(17, r.Value!.id);
        // the loaders open a stored scope by its source, and only PivotTree reads the tree slots written here
        Assert.Contains($"\"c\":{(int)Telbevex.Base.Objects.PivotTree.SavedScope.ScopeSource.PivotTree}", h.Only("Obj/CreateWithAtts").Body);
    }

    [Fact]
    public async Task Qualification_types_are_queried_from_the_master_db_as_typed_objects()
    {
        using var h = new AeHarness();
        h.Answer("Obj/Query", "[{\"id\":3,\"a\":634,\"d\":\"Electrician\"},{\"id\":4,\"a\":634,\"d\":\"Welder\"}]");

        // The ToolDbTarget.Telbevex target, with ordering by "d".
        var r = await h.Run(new QueryObjsTool(), new QueryObjsInput((int)ObjTypes.UserQualificationType, null, "d", false, null, ToolDbTarget.Telbevex));

        // Rows are built as their typed class by type code, so OfType keeps both rows.
        Assert.Equal(new[] { "Electrician", "Welder" }, r.Value!.OfType<UserQualificationType>().Select(q => q.DisplayName));
        var sent = h.Only("Obj/Query");
        // ToolDbTarget.Telbevex is sent as the "ActivityExchange" database target.
        Assert.Equal("ActivityExchange", sent.DbTarget);
        Assert.Contains("\"orderBy\":\"d\"", sent.Body);
        Assert.Contains("\"objTypeId\":634", sent.Body);
    }

    [Fact]
    public async Task Raw_values_without_an_attribute_list_are_asked_for_every_attribute()
    {
        using var h = new AeHarness();
        h.Answer("Data/GetRawValuesBatch", "[{\"objId\":3,\"values\":[{\"attId\":11,\"rowId\":1,\"dataType\":1,\"value\":\"Pump\"}]}]");

        // Ids 3, 3 and 0 go out as [3], with the duplicate and the zero dropped.
        var r = await h.Run(new GetObjRawValuesManyTool(), new GetObjRawValuesManyInput(new[] { 3, 3, 0 }));

        Assert.Equal((3, "Pump"), (Assert.Single(r.Value!).ObjId, r.Value![0].Values[0].Value));
        var body = h.Only("Data/GetRawValuesBatch").Body;
        Assert.Contains("\"objIds\":[3]", body);
        // a null list means all attributes; an empty one would ask for none
        Assert.DoesNotContain("attIds", body);
    }

    [Fact]
    public async Task Object_query_with_the_default_target_reads_the_project_db()
    {
        using var h = new AeHarness();
        h.Answer("Obj/Query", "[{\"id\":3,\"a\":606,\"d\":\"Civil\"}]");

        // With no target given, QueryObjsInput reads the project database.
        var r = await h.Run(new QueryObjsTool(), new QueryObjsInput((int)ObjTypes.Folder));

        Assert.True(r.Success, r.UserMessage);
        Assert.Equal(3, Assert.Single(r.Value!).id);
        Assert.Equal("V6", h.Only("Obj/Query").DbTarget);
    }

    [Fact]
    public async Task A_listed_model_is_overlaid_and_removed_on_the_db_it_was_listed_from()
    {
        using var h = new AeHarness();
        h.Answer("Model/List", "{\"modelsFolderId\":2,\"models\":[{\"blobFileObjId\":12,\"fileName\":\"a.ifc\"}]}");
        h.Answer("Model/Overlay", "{\"blobFileObjId\":12,\"elements\":[{\"globalId\":\"g1\",\"stateClass\":\"done\"}]}");
        h.Answer("Model/Remove", "{\"blobFileObjId\":12,\"blobFileRemoved\":true}");

        // The id from the list reply feeds the overlay and remove calls, as a caller would chain
        // them.
        var id = (await h.Run(new ListModelsTool(), new ListModelsInput())).Value!.Models[0].BlobFileObjId;
        var overlay = await h.Run(new ModelOverlayTool(), new ModelOverlayInput(id));
        var removed = await h.Run(new RemoveModelTool(), new RemoveModelInput(id));

        Assert.Equal("done", Assert.Single(overlay.Value!.Elements).StateClass);
        Assert.True(removed.Value!.BlobFileRemoved);
        var listedOn = h.Only("Model/List").DbTarget;
        Assert.Equal("V6", listedOn);
        Assert.Equal(listedOn, h.Only("Model/Overlay").DbTarget);
        // All three calls go to the same database target as the list, and the remove sends the
        // blob id in its query.
        Assert.Equal(listedOn, h.Only("Model/Remove").DbTarget);
        Assert.Contains("blobFileObjId=12", h.Only("Model/Remove").RawQuery);
    }

    /// <summary>
    /// A populator that leaves the target untouched, registered so that CreateSavedScopeTool finds
    /// the service.
    /// </summary>
    private sealed class KeepScope : Telbevex.L4.Toolbox.Core.ISavedScopePopulator
    {
        public void PopulateFromCurrentState(Telbevex.Base.Objects.PivotTree.SavedScope target) { }
    }
}
