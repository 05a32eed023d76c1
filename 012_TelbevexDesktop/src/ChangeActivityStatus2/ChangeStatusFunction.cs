/*
 * A context-menu command tied to one destination status. IsValidAsync decides whether it is
 * offered and caches the selected activities. GoAsync then either runs an assignment flow or shows
 * the status-change confirmation, after a required-fields check that calls RequiredFieldsGate.
 * Change sets come from the details window, the spreadsheet, or the cached selection, depending on
 * which menu owns the command. Each confirmation opens a modal ChangeActivityStatusWindow whose OK
 * and Cancel events close it, unhook the handlers, and record whether it was confirmed.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ActivityDetails;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.FileDrop;
using Telbevex.WpfInterop;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    public class ChangeStatusFunction : BaseFunction
    {
        /// <summary>
        /// The window currently shown. The event handlers treat null as already closed.
        /// </summary>
        ChangeActivityStatusWindow _cscw = null;
        DestinationStatus_WPF _ds;
        /// <summary>
        /// Reset at the start of each confirmation and set only by the OK handler.
        /// </summary>
        bool _wasConfirmed = false;
        /// <summary>Whether the last confirmation was submitted; the details window's Save reads it.</summary>
        public bool WasConfirmed => _wasConfirmed;

        /// <summary>
        /// Filled by IsValidAsync. The fallback in GetChangesFromSource reads it, so IsValidAsync
        /// must run before GoAsync for menus that are neither the details window nor the
        /// spreadsheet.
        /// </summary>
        List<Tuple<Telbevex.Base.Objects.ActivityInstance, List<Rel_Team_ActivityInstance>>> Selecteds { get; set; }

        public ChangeStatusFunction(BaseMenu cm, DestinationStatus_WPF ds) : base(cm)
        {
            Init(ds);
        }

        public void Init(DestinationStatus_WPF ds)
        {
            _ds = ds;
            // A null status leaves caption, icon and tooltip unset. GoAsync reads _ds.context, so
            // it needs a status here.
            if (ds == null) return;

            this.caption = ds.h1;
            this.Icon = ds.img1;
            if (ds.GlyphColor != null)
                this.IconColour = Color.FromRgb((byte)ds.GlyphColor.Item1, (byte)ds.GlyphColor.Item2, (byte)ds.GlyphColor.Item3);
            // The tooltip is only replaced when the second heading is non-empty.
            if (ds.h2 != null && ds.h2.Length > 0)
                this.tooltip = ds.h2;
        }

        List<ChangeSet> GetChangesFromSource()
        {
            // Build a ChangeSet list from the current context so the same window can be reused for all entry points
            List<ChangeSet> changes;
            if (cm is Telbevex.Desktop.ActivityDetails.ContextFunctions.Menu adw_menu)
                changes = adw_menu.adw.GetChanges();
            else if (cm is Spreadsheet.SpreadsheetContextFunctions.Menu ss_menu)
                changes = ss_menu.spreadsheet.GetChanges(true);
            else
            {
                // The fallback carries only the id and the loaded instance. temp_ai_loaded lets
                // RequiredFieldsGate read the current state without reloading the activity.
                changes = new List<ChangeSet>();
                foreach (var s in Selecteds)
                {
                    var cs = new ChangeSet();
                    cs.Activity_id = s.Item1.id;
                    cs.temp_ai_loaded = s.Item1;
                    changes.Add(cs);
                }
            }
            return changes;
        }

        public override async Task GoAsync()
        {
            // Phase-specific flows with their own confirmation view models
            switch (_ds.context)
            {
                // The three assignment contexts return here and skip the required-fields gate. All
                // other contexts fall through to the status change.
                case DestinationStatus_Base.enContext.PCAssignToTeam:
                    await Go_PC_Assign_an_Execute_Team();
                    return;
                case DestinationStatus_Base.enContext.TLAssign:
                    await Go_TL_AssignAsync();
                    return;
                case DestinationStatus_Base.enContext.TMAssignToMe:
                    await ShowConfirmation_OtherAsync(new ConfirmAssignToMe_VM(
                        Base.Objects.UserDrivenEvent.Category.ModifyAssignedTeamMembers, GetChangesFromSource(), _ds));
                    return;
            }

            // Standard status-change confirmation (both per-status and "Change to" status from one window)
            if (cm is Spreadsheet.SpreadsheetContextFunctions.Menu ssMenu)
            {
                await ShowConfirmation_SpreadsheetGroupsAsync(ssMenu);
                return;
            }

            // The view model is built first because its NewState is what the gate checks.
            var vm = new ConfirmChangeState_VM(Base.Objects.UserDrivenEvent.Category.UserChangingState, GetChangesFromSource(), _ds);
            if (await RefusedForRequiredAsync(vm.Changes, vm.NewState))
                return;

            await ShowConfirmation_OtherAsync(vm);
        }

        /// <summary>
        /// Confirms the spreadsheet selection one upload group at a time, groups with pending
        /// files first and their files seeded as attachments. Cancel stops the remaining groups.
        /// </summary>
        async Task ShowConfirmation_SpreadsheetGroupsAsync(Spreadsheet.SpreadsheetContextFunctions.Menu ssMenu)
        {
            // The gate checks the whole selection once, before it is split into upload groups.
            var changes = ssMenu.spreadsheet.GetChanges(true);
            var fileMap = ssMenu.spreadsheet.GetPendingFilePaths(true);
            var vm = new ConfirmChangeState_VM(Base.Objects.UserDrivenEvent.Category.UserChangingState, changes, _ds);
            if (await RefusedForRequiredAsync(changes, vm.NewState))
                return;

            var groups = SpreadsheetUploadPlanner.BuildGroups(changes, fileMap);
            // The sort key is 0 for groups with files and 1 for those without, and OrderBy is
            // stable. Groups A (no files), B (two files) and C (one file) are therefore shown as
            // B, C, A.
            foreach (var group in groups.OrderBy(g => g.FilePaths.Count == 0 ? 1 : 0))
            {
                var groupVm = new ConfirmChangeState_VM(Base.Objects.UserDrivenEvent.Category.UserChangingState, group.ChangeSets, _ds);
                // Cancel, or an error while showing, returns false and skips the remaining groups.
                if (!await ShowConfirmation_OtherAsync(groupVm, group.FilePaths.Count > 0 ? group.FilePaths : null))
                    break;
            }
        }

        /// <summary>
        /// The required-fields gate: shows the standard notice and returns true when a
        /// required field would be left empty. A failed check lets the change go ahead.
        /// </summary>
        async Task<bool> RefusedForRequiredAsync(List<ChangeSet> changes, Telbevex.Base.Objects.ActivityInstance.State newState)
        {
            // The activity open in the details window, if any, is passed so the gate judges it
            // from its in-memory data.
            var open = (cm as Telbevex.Desktop.ActivityDetails.ContextFunctions.Menu)?.adw?.afl;
            string refusal;
            try
            {
                refusal = await RequiredFieldsGate.RefusalAsync(changes, newState, open);
            }
            catch (System.Exception ex)
            {
                // A failed check only leaves a trace warning and returns false, so the change goes
                // ahead.
                System.Diagnostics.Trace.TraceWarning("Required check failed: " + ex.Message);
                return false;
            }
            if (refusal == null)
                return false;

            // None means no state change, so the edit is a save rather than a completion.
            var title = newState == Telbevex.Base.Objects.ActivityInstance.State.None
                ? "Cannot save yet"
                : "Cannot complete yet";
            // A single change can be fixed on the Work tab. Several changes need each activity
            // opened.
            var advice = changes.Count == 1
                ? "Fill them in on the Work tab, then try again."
                : "Open each activity, fill them in, then try again.";
            Desktop.ProjectControl.Attributes.AttributeSetMessageWindow.Notice(title, refusal + "\n\n" + advice);
            return true;
        }

        /// <summary>
        /// Returns true only when the OK event fired while this window was shown.
        /// </summary>
        async Task<bool> ShowConfirmation_OtherAsync(ConfirmBase_VM vm, IEnumerable<string> seedAttachmentPaths = null)
        {
            _wasConfirmed = false;
            try
            {
                // A new window is built for every confirmation, and the handlers clear _cscw when
                // it closes.
                _cscw = new ChangeActivityStatusWindow();
                _cscw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _cscw.Init();
                if (seedAttachmentPaths != null)
                    _cscw.csc.comments.SeedAttachments(seedAttachmentPaths);
                _cscw.csc.CancelledEvent += csc_CancelledEvent;
                _cscw.csc.OkEvent += csc_OkEvent;
                // The view model is initialised with the owning menu before it becomes the data
                // context.
                vm.Init(cm);
                _cscw.DataContext = vm;
                // Blocks until the window closes, so _wasConfirmed has been settled by the
                // handlers when it is read below.
                CustomChromeLibrary.ModalDialog.Show(_cscw);
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            return _wasConfirmed;
        }

        void csc_CancelledEvent(object sender, System.EventArgs e)
        {
            if (_cscw == null) return;

            _cscw.Close();
            // The handlers are unhooked and the field cleared so the next confirmation starts
            // fresh and stale events are ignored.
            _cscw.csc.CancelledEvent -= csc_CancelledEvent;
            _cscw.csc.OkEvent -= csc_OkEvent;
            _cscw = null;
        }

        void csc_OkEvent(object sender, System.EventArgs e)
        {
            if (_cscw == null) return;
            // Set before closing, so the confirmation still counts even if Close throws.
            _wasConfirmed = true;

            try
            {
                _cscw.Close();
                _cscw.csc.CancelledEvent -= csc_CancelledEvent;
                _cscw.csc.OkEvent -= csc_OkEvent;
                _cscw = null;
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Only reached with a window when Close or the unhooking threw before the field
                // was cleared; the window is re-enabled.
                if (_cscw != null)
                    _cscw.IsEnabled = true;
            }
        }

        public override async Task<bool> IsValidAsync()
        {
            if (cm == null) return false;

            Selecteds = ((BaseMenu)cm).Selected_Activities_And_TeamRelations;
            if (Selecteds == null || Selecteds.Count == 0)
                return false;

            // The project flag defaults to false when there is no project.
            if (!_ds.IsValid(Selecteds, App.CurrentRole,
                    GeneralContext.teamAE?.id, GeneralContext.proj?.TeamsMayPullBackApproved ?? false))
                return false;

            // AE "Assign to me": nothing to offer when every selected activity is already assigned to the current user.
            // Computed from the grid/spreadsheet the menu already has loaded - no extra fetch needed.
            if (_ds.context == DestinationStatus_Base.enContext.TMAssignToMe)
            {
                // If the menu gives no id list, the command stays offered.
                var mine = ((BaseMenu)cm).MyAssignedActivityIds;
                if (mine != null && Selecteds.All(s => mine.Contains(s.Item1.id)))
                    return false;
            }

            return true;
        }

        async Task<Tuple<Telbevex.Base.Objects.Team, bool>> Select_an_Execute_Team()
        {
            // The tuple returns the team and whether the picker was cancelled. A null response
            // means cancel; an empty response or a null first entry means no team.
            var resp = await SelectTeams.SelectTeamAEs(Base.Rel.Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion, allowNone: true, multiSelect: false, noneTooltip: "Take the execution team off the selected activities");
            if (resp == null)
                return new(null, true);
            if (resp.Count == 0 || resp[0] == null)
                return new(null, false);
            return new(resp[0], false);
        }

        async Task Go_PC_Assign_an_Execute_Team()
        {
            try
            {
                var result = await Select_an_Execute_Team();
                if (result.Item2) return;

                ConfirmModifyExecutionTeam_VM vm;
                // A null team picks the RemoveExecutionTeam category. Any other team picks
                // AssignExecutionTeam.
                if (result.Item1 == null)
                    vm = new ConfirmModifyExecutionTeam_VM(Telbevex.Base.Objects.UserDrivenEvent.Category.RemoveExecutionTeam, GetChangesFromSource(), _ds, null);
                else
                    vm = new ConfirmModifyExecutionTeam_VM(Telbevex.Base.Objects.UserDrivenEvent.Category.AssignExecutionTeam, GetChangesFromSource(), _ds, result.Item1);
                await ShowConfirmation_OtherAsync(vm);
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Hides the loading overlay on every exit, including cancel and errors.
                App.CurrentScopeContainer.gcw.grdLoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        async Task Go_TL_AssignAsync()
        {
            try
            {
                // Picking users and/or a category (or neither, for "No assignment")
                var selection = await SelectTeamMembers.GoWithCategoryOption(GeneralContext.teamTelbevex);
                if (selection.WasCancelled)
                    return;

                ConfirmAssignTeamMembersOrCategory_VM vm;
                // "No assignment" passes null users and a null category.
                if (selection.IsNoneSelected)
                    vm = new ConfirmAssignTeamMembersOrCategory_VM(Telbevex.Base.Objects.UserDrivenEvent.Category.ModifyAssignedTeamMembers, GetChangesFromSource(), _ds, null, null);
                else
                    vm = new ConfirmAssignTeamMembersOrCategory_VM(Telbevex.Base.Objects.UserDrivenEvent.Category.ModifyAssignedTeamMembers, GetChangesFromSource(), _ds, selection.SelectedUsers, selection.SelectedCategory);
                await ShowConfirmation_OtherAsync(vm);
            }
            catch (System.Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Hides the loading overlay on every exit, including cancel and errors.
                App.CurrentScopeContainer.gcw.grdLoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }
    }
}
