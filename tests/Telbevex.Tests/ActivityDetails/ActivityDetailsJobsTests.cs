/*
 * Tests for the rules behind the activity details window and for its view models. The pure rule
 * classes (drafts, unsaved changes, Save entries, workflow steps, window size) are called directly
 * with fixed inputs. The status and history view models run against an AeHarness that answers
 * endpoint paths with canned JSON and records requests and toasts in its log. RenameUi stands in
 * for the dialog, notification and attachment services, and NoSession stands in for the session.
 * The async commands are awaited by polling the view model or the harness log until the expected
 * state appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;
using Telbevex.Tests.AeTools;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails.Drafts;
using Telbevex.UI.Core.Cells;
using Telbevex.UI.Core.Toolsets;
using Xunit;

namespace Telbevex.Tests.ActivityDetails;

/// <summary>The rules the activity details window runs on: drafts, the unsaved-changes prompt, its Save entry and its size.</summary>
public class ActivityDetailsJobsTests
{
    /// <summary>
    /// One fixed draft key shared by the draft tests. A key whose first part is 0 builds no draft
    /// (see the second BuildDraft call below).
    /// </summary>
    static readonly ActivityDraftKey Key = new(7, 3, 42);

    /// <summary>
    /// A form field that differs only in its saved and current values. A field counts as unsaved
    /// when the two differ, e.g. Field("1", "2").
    /// </summary>
    static DraftFormField Field(string saved, string current) =>
        new(101, DataAtt.DataTypes.String, "Reading", "Checks", 1, 1, saved, current);

    [Fact]
    public async Task Draft_is_stored_then_offered_back_and_dropped_once_saved()
    {
        // A fresh folder under the temp path for each run, so the store reads only what this test
        // wrote. The finally block removes it even when an assert fails.
        var root = Path.Combine(Path.GetTempPath(), "desk15_drafts_" + Guid.NewGuid().ToString("N"));
        try
        {
            var store = new JsonFileActivityDraftStore(root);
            var now = DateTime.UtcNow;
            // One field changed from "1" to "2", so BuildDraft returns a draft rather than null.
            // The 100 here is passed again as the fourth DraftOpenContext argument below.
            var draft = ActivityDraftRules.BuildDraft(Key, 5, "Inspect: Pump A", now, 100, null, new[] { Field("1", "2") });
            Assert.NotNull(draft);
            await store.SaveAsync(draft!);

            var loaded = await store.LoadAsync(Key);
            // The store round-trips the field, and its DraftValue is the value that was current
            // when the draft was built.
            Assert.Equal("2", Assert.Single(loaded!.Fields).DraftValue);

            var form = new[] { Field("1", "1") };
            var open = new DraftOpenContext(now, true, true, 100, form);
            // The form still shows the saved "1" while the draft holds "2", so the user is asked,
            // and exactly that field is offered for restore.
            Assert.Equal(DraftOpenAction.Ask, ActivityDraftRules.Decide(loaded, open));
            Assert.Single(ActivityDraftRules.FieldsToRestore(loaded, form));

            // somebody saved the same value since: nothing is left to put back
            var savedForm = new[] { Field("2", "2") };
            Assert.Equal(DraftOpenAction.DeleteNothingToRestore, ActivityDraftRules.Decide(loaded, open with { Form = savedForm }));
            // Even with a value left to restore, a form the user cannot edit drops the draft.
            Assert.Equal(DraftOpenAction.DeleteCannotEdit, ActivityDraftRules.Decide(loaded, open with { CanEdit = false }));
            // Opening exactly KeepFor after the draft time already counts as expired, so the
            // boundary is not inclusive.
            Assert.Equal(DraftOpenAction.DeleteExpired, ActivityDraftRules.Decide(loaded, open with { NowUtc = now + ActivityDraftRules.KeepFor }));

            await store.DeleteAsync(Key);
            // After DeleteAsync, LoadAsync gives null rather than throwing.
            Assert.Null(await store.LoadAsync(Key));
        }
        finally
        {
            // The recursive delete removes the draft files that the store created inside the
            // folder.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    [Fact]
    public void Nothing_unsaved_builds_no_draft()
    {
        // No field differs from its saved value, so there is nothing to keep and BuildDraft
        // returns null.
        Assert.Null(ActivityDraftRules.BuildDraft(Key, 5, "x", DateTime.UtcNow, null, null, new[] { Field("1", "1") }));
        Assert.Null(ActivityDraftRules.BuildDraft(new ActivityDraftKey(0, 3, 42), 5, "x", DateTime.UtcNow, null, null, new[] { Field("1", "2") }));
    }

    [Fact]
    public void Unsaved_changes_are_asked_about_once()
    {
        // A count of 0 never asks; 2 changed fields ask unless the second argument is true.
        Assert.False(UnsavedChangesRules.MustAsk(0, false));
        Assert.True(UnsavedChangesRules.MustAsk(2, false));
        Assert.False(UnsavedChangesRules.MustAsk(2, true));
        // The question names the field count and the reason for leaving, here a refresh.
        var q = UnsavedChangesRules.Question(2, UnsavedChangesRules.Leaving.Refresh);
        Assert.Contains("2 fields", q);
        Assert.Contains("before you refresh", q);
    }

    [Fact]
    public void A_field_with_no_value_yet_counts_as_changed_only_once_edited()
    {
        // A cell created with a null value is unchanged until its value is set. Setting "Done"
        // then marks it changed.
        var cell = new DataRec_VM(new DataAtt { id = 101, C = DataAtt.DataTypes.String }, null, true, 0);
        Assert.False(cell.get_isChanged());
        cell.ValueString = "Done";
        Assert.True(cell.get_isChanged());
    }

    [Fact]
    public void Team_lead_save_entry_is_offered_only_on_open_team_work()
    {
        // The team lead's TLAddAdditionalInfo entry has destState None, so choosing it saves
        // without moving the activity to another state.
        var save = new DestinationStatuses_Base().GetForTL().Single(d => d.context == DestinationStatus_Base.enContext.TLAddAdditionalInfo);
        Assert.Equal(ActivityInstance.State.None, save.destState);

        // Builds a one-activity selection in the given state with no team links, which is the
        // input shape IsValid takes.
        List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> On(ActivityInstance.State s) =>
            new() { new(new ActivityInstance { C = s }, new List<Rel_Team_ActivityInstance>()) };
        // The entry is valid for the TL role on TL_AssignedTo_TM and invalid on PC_Accepted.
        Assert.True(save.IsValid(On(ActivityInstance.State.TL_AssignedTo_TM), TelbevexConstants.TelbevexRoles.TL, 1));
        Assert.False(save.IsValid(On(ActivityInstance.State.PC_Accepted), TelbevexConstants.TelbevexRoles.TL, 1));
    }

    [Fact]
    public void Workflow_steps_take_the_loaded_project_row_as_the_project_control_step()
    {
        // The project's assignment row arrives with a parent built from its type code.
        var ai = new ActivityInstance { Assignments = new() { new() { Parent = Obj.ObjFromType(ObjTypes.Project) } } };
        Assert.True(WorkflowSteps.HasProjectRow(ai));
        // The assignment whose parent is a project is recognised, and Build returns exactly one
        // step for it.
        Assert.Single(WorkflowSteps.Build(ai, new Project()));
    }

    [Fact]
    public void Details_window_opens_at_four_fifths_of_the_screen_within_its_margins()
    {
        // With no saved size the width is 1536, four fifths of the 1920 screen width, and the
        // height comes out at 1040.
        Assert.Equal((1536d, 1040d), DetailsWindowSizeRules.OpenSize(null, 1920, 1080, 800, 500));
        // A size written by Format from 899.6 × 600.2 reads back as 900 × 600.
        Assert.Equal((900d, 600d), DetailsWindowSizeRules.OpenSize(DetailsWindowSizeRules.Format(899.6, 600.2), 1920, 1080, 800, 500));
        // A hand-edited or stale size opens as if none were saved.
        foreach (var bad in new[] { "800", "0,600", "800,Infinity" })
            Assert.Equal((1536d, 1040d), DetailsWindowSizeRules.OpenSize(bad, 1920, 1080, 800, 500));
    }

    [Fact]
    public async Task Status_card_reads_the_types_required_qualifications_from_the_links_the_editor_saves()
    {
        // The harness is disposed at the end of the test through using.
        using var h = new AeHarness();
        // One link from ruleset 8 to child 12, then the batch read that turns child 12 into an
        // object with c = 40 and d = "Confined space".
        h.Answer("Rel/ChildrenByParent", "[{\"id\":3,\"parentId\":8,\"childId\":12,\"rtA\":79}]");
        h.Answer("Obj/GetBatch", "[{\"id\":12,\"a\":634,\"c\":40,\"d\":\"Confined space\"}]");
        var ar = new ActivityRuleset { id = 8 };
        var afl = new ActivityFullyLoaded { Activity = new ActivityInstance { id = 42, Assignments = new() }, ActivityRuleset = ar };
        // The arguments passed as null! are not used by Refresh on this path. NoSession answers
        // every session member with its type's default.
        var vm = new StatusViewModel(afl, new AeToolset(() => h.Dispatcher, () => 7), new TelbevexToolset(() => h.Dispatcher),
            null!, DispatchProxy.Create<ISessionContext, NoSession>(), null!, null!, null!);

        await vm.Refresh();

        // The requirement found through the link makes the card visible and supplies its
        // description text.
        Assert.Equal((true, "Confined space"), (vm.AreQualificationRequirementsVisible, vm.QualificationRequirements_Description));
        // Refresh also fills QualificationRequirements on the ruleset object that was passed in,
        // and C is taken from the reply's "c" field.
        Assert.Equal(40, Assert.Single(ar.QualificationRequirements).C);
        // The link query is filtered by the numeric value of
        // ActivityRuleset_UserQualificationType.
        Assert.Contains($"rtA={(int)RelTypes.ActivityRuleset_UserQualificationType}", h.Only("Rel/ChildrenByParent").RawQuery);
    }

    [Fact]
    public async Task Status_card_shows_the_latest_comment_of_the_activity_history()
    {
        using var h = new AeHarness();
        // Two events, with changeTicks 100 and 200. The one at 200 is the latest, so Bo's comment
        // is shown, and only its first line "Slab poured" appears in LastComment_Line.
        h.Answer("Activity/UdeTimeline", "{\"events\":[{\"ude\":{\"id\":8,\"a\":614},\"username\":\"Ada\",\"comment\":\"older\",\"changeTicks\":100}," +
            "{\"ude\":{\"id\":9,\"a\":614},\"username\":\"Bo\",\"comment\":\"Slab poured\\nsee photos\",\"changeTicks\":200}]}");
        var afl = new ActivityFullyLoaded { Activity = new ActivityInstance { id = 42, Assignments = new() }, ActivityRuleset = new ActivityRuleset { id = 8 } };
        var vm = new StatusViewModel(afl, new AeToolset(() => h.Dispatcher, () => 7), new TelbevexToolset(() => h.Dispatcher),
            null!, DispatchProxy.Create<ISessionContext, NoSession>(), null!, null!, null!);

        await vm.Refresh();

        Assert.Equal((true, true, "Slab poured"), (vm.HasLastComment, vm.HasDetailRows, vm.LastComment_Line));
        Assert.StartsWith("Bo · ", vm.LastComment_Byline);
    }

    [Fact]
    public async Task A_blank_attachment_rename_sends_and_announces_nothing()
    {
        using var h = new AeHarness();
        // Both write endpoints answer, so a non-blank rename can succeed end to end.
        h.Answer("PrimitivesObj/UpdateField", "{}");
        h.Answer("Data/SetByRowId", "{}");
        var bf = new BlobFile { id = 60, D = "pump.pdf" };
        // The file's third system attribute carries the stored file name.
        bf.SystemAtts[2].DataRec = new DataRec(1103, 77, 60, DataAtt.DataTypes.String, "pump.pdf");
        // The prompt answers " " on the first rename and "valve.pdf" on the second.
        var ui = new RenameUi(new Queue<string>(new[] { " ", "valve.pdf" }));
        var vm = new HistoryItemViewModel(new UserDrivenEvent { Files = new() { bf } }, false, false, new AeToolset(() => h.Dispatcher, () => 7),
            null!, DispatchProxy.Create<ISessionContext, NoSession>(), ui, ui, null!, ui);
        var afo = Assert.Single(vm.Attachments);

        vm.FileRenameClickedCommand.Execute(afo);
        vm.FileRenameClickedCommand.Execute(afo);
        // The command runs asynchronously. This waits at most 200 × 25 ms, five seconds, for the
        // rename to show.
        for (int i = 0; i < 200 && afo.DisplayName != "valve.pdf"; i++) await Task.Delay(25);

        Assert.Equal(("valve.pdf", "valve.pdf"), (afo.DisplayName, bf.D));
        Assert.Equal("valve.pdf renamed successfully.", Assert.Single(ui.Notes));
        // Only the second, non-blank rename reached the server. The blank one sent no request and
        // added no note.
        Assert.Single(h.Requests, r => r.Path == "/api/PrimitivesObj/UpdateField");
    }

    [Fact]
    public async Task An_attachment_rename_the_server_refuses_is_neither_announced_nor_shown()
    {
        // No endpoint is answered yet, so the first rename's name write is refused.
        using var h = new AeHarness();
        var bf = new BlobFile { id = 60, D = "pump.pdf" };
        bf.SystemAtts[2].DataRec = new DataRec(1103, 77, 60, DataAtt.DataTypes.String, "pump.pdf");
        var ui = new RenameUi(new Queue<string>(new[] { "valve.pdf", "gate.pdf" }));
        var vm = new HistoryItemViewModel(new UserDrivenEvent { Files = new() { bf } }, false, false, new AeToolset(() => h.Dispatcher, () => 7),
            null!, DispatchProxy.Create<ISessionContext, NoSession>(), ui, ui, null!, ui);
        var afo = Assert.Single(vm.Attachments);

        // The name write is refused; then it is stored but the original-name row is refused.
        vm.FileRenameClickedCommand.Execute(afo);
        // Waits until the first refusal has produced a toast before the second rename starts.
        for (int i = 0; i < 200 && !h.Log.Any(l => l.StartsWith("toast")); i++) await Task.Delay(25);
        // From here the name write succeeds. Data/SetByRowId stays unanswered, so the second step
        // of the second rename fails.
        h.Answer("PrimitivesObj/UpdateField", "{}");
        vm.FileRenameClickedCommand.Execute(afo);
        for (int i = 0; i < 200 && vm.ProgressCaption != "Renaming file complete"; i++) await Task.Delay(25);

        // The blob keeps the new name "gate.pdf", but the shown name stays "pump.pdf" because the
        // second rename did not complete.
        Assert.Equal(("pump.pdf", "gate.pdf"), (afo.DisplayName, bf.D));
        Assert.Equal("gate.pdf renamed successfully.", Assert.Single(ui.Notes));
        // One error toast for each refused request. The success note still appears for the stored
        // name.
        Assert.Equal(2, h.Log.Count(l => l.StartsWith("toast Error")));
    }

    [Fact]
    public async Task An_attachment_delete_the_server_refuses_stays_listed()
    {
        using var h = new AeHarness();
        var bf = new BlobFile { id = 60, D = "pump.pdf" };
        var ui = new RenameUi(new Queue<string>());
        var vm = new HistoryItemViewModel(new UserDrivenEvent { id = 12, Files = new() { bf } }, false, false, new AeToolset(() => h.Dispatcher, () => 7),
            null!, DispatchProxy.Create<ISessionContext, NoSession>(), ui, ui, null!, ui);
        var afo = Assert.Single(vm.Attachments);

        // No endpoint is answered, so the server refuses the delete.
        vm.FileDeleteClickedCommand.Execute(afo);
        for (int i = 0; i < 200 && vm.ProgressCaption != "Deleting file complete"; i++) await Task.Delay(25);

        // The same attachment object is still the only entry, so the list is not rebuilt or
        // emptied on refusal.
        Assert.Same(afo, Assert.Single(vm.Attachments));
        Assert.Single(h.Log, l => l.StartsWith("toast Error"));
    }

    /// <summary>The prompt answers the queued names in turn; notices are kept; attachments are plain.</summary>
    sealed class RenameUi(Queue<string> names) : IDialogService, INotificationService, IAttachmentFactory
    {
        /// <summary>
        /// Collects the content of every notice and error, so a test can count the announcements.
        /// </summary>
        public readonly List<string> Notes = new();
        public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(true);
        public Task MessageAsync(string title, string message) => Task.CompletedTask;
        /// <summary>
        /// Dequeue throws InvalidOperationException when the queue is empty, so each test queues
        /// one name per rename it triggers.
        /// </summary>
        public Task<string> PromptTextAsync(string title, string currentValue) => Task.FromResult(names.Dequeue());
        public void Notify(string caption, string content, NotificationCategory category) => Notes.Add(content);
        public void NotifyError(string content, Exception exception) => Notes.Add(content);
        public void NotifyFunctionalityMissing() { }
        /// <summary>
        /// Wraps the blob file directly, so the attachment's file name is always the blob's current
        /// D.
        /// </summary>
        public AttachmentFileObject FromBlobFile(BlobFile blobFile) => new Afo { Blob = blobFile };
        public AttachmentFileObject FromExternalFile(Telbevex.Base.External.XObj refFile) => null!;
        sealed class Afo : AttachmentFileObject
        {
            public override Task<string> GetFilename() => Task.FromResult(Blob.D);
            public override Task<bool> Open() => Task.FromResult(true);
        }
    }

    /// <summary>A session with nothing in it: every member answers its type's default.</summary>
    public class NoSession : DispatchProxy
    {
        /// <summary>
        /// Value-type members get a new default instance, and void and reference-type members get
        /// null. The void check is needed because CreateInstance cannot build void.
        /// </summary>
        protected override object? Invoke(MethodInfo? m, object?[]? args) =>
            m!.ReturnType.IsValueType && m.ReturnType != typeof(void) ? Activator.CreateInstance(m.ReturnType) : null;
    }
}
