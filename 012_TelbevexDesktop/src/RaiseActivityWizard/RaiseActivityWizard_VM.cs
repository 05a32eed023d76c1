/*
 * Drives a wizard for raising an activity. Each page has a child view model that collects one
 * piece of input, and this class decides which pages can be left, which are skipped, and what
 * happens on Finish. Every change of SelectedIndex, and every status event from the template and
 * finish pages, runs EnableDisableShowHideTabs. That method rechecks each page's input and sets
 * the Back, Next and prerequisite flags. MoveNext and MoveBack step the index and skip pages that
 * are collapsed for the current role. The finish page's event leads to Finish, which builds the
 * change sets, uploads them and raises Finished.
 */
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.EmailDistribution;
using Telbevex.Desktop.GeneralControls;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public class RaiseActivityWizard_VM : Base_VM, IDisposable
    {
        /// <summary>
        /// The numeric values are the page positions that SelectedIndex holds. MoveNext and
        /// MoveBack step through these integers by one, so the order here is the order in which
        /// pages are visited.
        /// </summary>
        public enum Tabs
        {
            SelectAdhoc = 0,
            AppliesTo = 1,
            DataEntry = 2,
            ExecutionTeam = 3,
            TeamMembers = 4,
            AppendCommentsAndAttach = 5,
            Email = 6,
            Finish = 7,
        }

        private bool _IsBackEnabled;
        public bool IsBackEnabled
        {
            get => _IsBackEnabled;
            set
            {
                _IsBackEnabled = value;
                RaisePropertyChanged();
            }
        }

        private bool _IsNextEnabled;
        public bool IsNextEnabled
        {
            get => _IsNextEnabled;
            set
            {
                _IsNextEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed by every EnableDisableShowHideTabs call. It is true only when a template is
        /// loaded and the applies-to input passes its check.
        /// </summary>
        private bool _IsPrereqsDone;
        public bool IsPrereqsDone
        {
            get => _IsPrereqsDone;
            set
            {
                _IsPrereqsDone = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each assignment recomputes the button flags. When MoveNext or MoveBack skips a page, the
        /// flags are recomputed once per step, and once more by their own call at the end.
        /// </summary>
        private int _SelectedIndex;
        public int SelectedIndex
        {
            get => _SelectedIndex;
            set
            {
                _SelectedIndex = value;
                RaisePropertyChanged();

                EnableDisableShowHideTabs();
            }
        }

        public SelectTemplate_VM vm_SelectTemplate { get; private set; }

        private SelectTemplate_Result _selectTemplateResult;

        /// <summary>
        /// The setter only runs the template check and discards its result. The status handler
        /// assigns the backing field directly, so this setter does not run on that path.
        /// </summary>
        public SelectTemplate_Result selectTemplateResult
        {
            get => _selectTemplateResult;
            set
            {
                _selectTemplateResult = value;
                UpdateIfTabIsOk_SelectTemplateTab();
            }
        }

        /// <summary>
        /// Assigned from outside the class. The check run here has no side effects and does not
        /// update the buttons, so Next stays as it was until the next EnableDisableShowHideTabs
        /// call, such as on the next page move.
        /// </summary>
        private ApplicableTo_Result _applicableResult;
        public ApplicableTo_Result applicableResult
        {
            get => _applicableResult;
            set
            {
                _applicableResult = value;
                UpdateIfTabIsOk_AppliesToTab();
            }
        }

        public DataEntry_VM vm_DataEntry { get; private set; }

        public SelectTeams_VM vm_SelectExecTeam { get; private set; }

        public SelectTeamMembers_VM vm_SelectTeamMembers { get; private set; }

        /// <summary>
        /// Must be filled in by a subscriber of CallbackGetNonMVVMResults before Finish runs. If it
        /// is still null when the finish page signals, the wizard returns to the comments page
        /// instead of uploading.
        /// </summary>
        public CommentsAndFiles_Results commentsAndFilesResult { get; set; }

        public EmailDistributionControl_VM vm_Email { get; private set; }

        public Finish_VM vm_Finish { get; private set; }


        public event EventHandler CallbackGetNonMVVMResults;  // passing "this" back to main page so that it can call non MVVM methods

        /// <summary>
        /// Raised after a successful upload, even when no ids come back. It is not raised if any
        /// step of Finish throws.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Only the template and finish pages are subscribed to. The team and member pages set
        /// their visibility from the current role in their constructors, so page skipping is fixed
        /// for the wizard's lifetime. The execution-team page is built for the ForCompletion
        /// context, which allows a single team.
        /// </summary>
        public RaiseActivityWizard_VM()
        {
            vm_SelectTemplate = new SelectTemplate_VM();
            vm_SelectTemplate.ControlStatusChanged += Vm_ControlStatusChanged;

            vm_SelectExecTeam = new SelectTeams_VM(Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion);
            vm_SelectTeamMembers = new SelectTeamMembers_VM();

            vm_DataEntry = new DataEntry_VM();

            vm_Email = new EmailDistributionControl_VM(Rel_Email_Parent_User.enAlertType.RaisingAnActivity);

            vm_Finish = new Finish_VM();
            vm_Finish.ControlStatusChanged += Vm_ControlStatusChanged;
        }

        #region IDisposable Support

        /// <summary>
        /// Detaches the two handlers the constructor attached, so the child view models no longer
        /// call back into this instance. The disposedValue flag makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    vm_SelectTemplate.ControlStatusChanged -= Vm_ControlStatusChanged;
                    vm_Finish.ControlStatusChanged -= Vm_ControlStatusChanged;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Initialize 

        /// <summary>
        /// Starts false and is set once by Dispose(bool). It is not read outside disposal.
        /// </summary>
        bool disposedValue;
        /// <summary>
        /// Loading the template list sets the template page's selected index, which raises its
        /// status event. The handler then stores the selection in _selectTemplateResult.
        /// </summary>
        public async Task Init(ActivityTemplate initial_selected_template = null)
        {
            await vm_SelectTemplate.Init(initial_selected_template);

            vm_Email.InitAsync();

            // With a preselected template, the wizard jumps straight to the AppliesTo page, but
            // only when the handler has already stored a loaded template. Otherwise it stays on
            // the first page.
            if (initial_selected_template != null)
                if (UpdateIfTabIsOk_SelectTemplateTab())
                    MoveNext();
        }

        #endregion

        #region State Managament

        /// <summary>
        /// Runs every page check on each call, not only the current page's. This means the
        /// data-entry page is re-initialised and the finish page's flags are refreshed whichever
        /// page is showing.
        /// </summary>
        public void EnableDisableShowHideTabs()
        {
            bool SelectTemplate_IsOk = UpdateIfTabIsOk_SelectTemplateTab();
            bool AppliesTo_IsOk = UpdateIfTabIsOk_AppliesToTab();
            UpdateIfTabIsOk_DataEntryTab();
            UpdateIfTabIsOk_FinishTab();

            IsPrereqsDone = SelectTemplate_IsOk && AppliesTo_IsOk;

            // Example: on AppliesTo (1), ad-hoc option with an empty description gives Back
            // enabled and Next disabled. On DataEntry (2) through Email (6), both are always
            // enabled. On Finish, Next is off.
            switch ((Tabs)SelectedIndex)
            {
                case Tabs.SelectAdhoc:
                    IsBackEnabled = false;
                    IsNextEnabled = SelectTemplate_IsOk;
                    break;

                case Tabs.AppliesTo:
                    IsBackEnabled = true;
                    IsNextEnabled = AppliesTo_IsOk;
                    break;

                case Tabs.Finish:
                    IsBackEnabled = true;
                    IsNextEnabled = false;
                    break;

                default:
                    IsBackEnabled = true;
                    IsNextEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// The only requirement is a selection whose template object is present. The template
        /// attributes may still be loading.
        /// </summary>
        private bool UpdateIfTabIsOk_SelectTemplateTab()
        {
            if (selectTemplateResult == null || selectTemplateResult.loadedTemplate == null) return false;            

            return true;
        }

        /// <summary>
        /// Re-initialises the data-entry page only when its template differs by id from the
        /// selected one. For example, switching from template 7 to template 9 reloads the page,
        /// while rechecking with 9 still selected keeps the entered data.
        /// </summary>
        private bool UpdateIfTabIsOk_DataEntryTab()
        {
            if (selectTemplateResult == null || selectTemplateResult.loadedTemplate == null) return false;

            if (vm_DataEntry == null || vm_DataEntry.template == null || vm_DataEntry.template.id != selectTemplateResult.loadedTemplate.id)
                vm_DataEntry.Init(selectTemplateResult.loadedTemplate);

            return true;
        }

        /// <summary>
        /// Option 1 needs a non-empty description and option 2 needs at least one selected object.
        /// Any other option value, or no result at all, fails the check.
        /// </summary>
        private bool UpdateIfTabIsOk_AppliesToTab()
        {
            if (applicableResult == null) return false;

            switch (applicableResult.SelectedOption)
            {
                case 1: // adhoc
                    if (applicableResult.AdhocDescription.Length == 0)
                        return false;
                    else return true;

                case 2: // simobj(s)
                    if (applicableResult.SelectedObjects == null) return false;
                    if (applicableResult.SelectedObjects.Count == 0) return false;

                    return true;
            }

            return false; // default
        }

        /// <summary>
        /// Always returns true once the finish and execution-team view models and an applies-to
        /// result exist, but EnableDisableShowHideTabs ignores the value. Its real work is setting
        /// the finish page's flags.
        /// </summary>
        private bool UpdateIfTabIsOk_FinishTab()
        {
            if (vm_Finish == null || vm_SelectExecTeam==null) return false;

            if (applicableResult == null) return false;

            switch (applicableResult.SelectedOption)
            {
                case 1: // adhoc
                    vm_Finish.OpenActivityWhenRaised = true;
                    break;

                case 2: // simobj(s)
                    if (applicableResult.SelectedObjects == null || applicableResult.SelectedObjects.Count <= 1)
                        vm_Finish.OpenActivityWhenRaised = true; // 0 or 1 simobj(s) selected. Allow to immediately open up activity after it's raised.
                    else
                        vm_Finish.OpenActivityWhenRaised = false; // more than 1 simobj(s) selected. Should not allow to immediately exec/signoff activity being raised because user might not be able to easily get back to newly raised activities.                        
                    break;
            }

            // HasAssignments is true only for exactly one chosen item. For example, a TL who
            // picked two members gets false, and a PC with one team gets true. When the user is
            // neither PC nor TL, CanFlagToPC and HasAssignments are left unchanged.
            if (vm_Finish.IsPC)
            {
                vm_Finish.CanFlagToPC = true;

                if (vm_SelectExecTeam.Items == null || vm_SelectExecTeam.Items.Count != 1)
                    vm_Finish.HasAssignments = false;
                else
                    vm_Finish.HasAssignments = true;
            }
            else if (vm_Finish.IsTL)
            {
                vm_Finish.CanFlagToPC = true;

                if (vm_SelectTeamMembers.Items == null || vm_SelectTeamMembers.Items.Count != 1)
                    vm_Finish.HasAssignments = false;
                else
                    vm_Finish.HasAssignments = true;
            }

            return true;
        }

        /// <summary>
        /// Handles both child events. Being async void, any exception after the first await is not
        /// observed by the child that raised the event.
        /// </summary>
        private async void Vm_ControlStatusChanged(object sender, EventArgs e)
        {
            if (sender is SelectTemplate_VM)
            {
                // Writes the backing field so that the new selection is stored before the template
                // load is awaited.
                _selectTemplateResult = ((SelectTemplate_VM)sender).GetResult();

                // we need to load template & atts here instead of async on UpdateIfTabIsOk_SelectTemplateTab() so that we can make them available to DataEntryControl.Init() which would be called right after the following statement and UpdateIfTabIsOk_SelectTemplateTab().
                await _selectTemplateResult.Template_get();
                // notify the UI so that the data entry page gets refreshed with the newly loaded template.
                RaisePropertyChanged(nameof(vm_DataEntry));
            }
            else if (sender is Finish_VM)
            {
                // Runs synchronously, so a subscriber can assign commentsAndFilesResult before the
                // null check below.
                CallbackGetNonMVVMResults?.Invoke(this, null);

                if (commentsAndFilesResult == null)
                {
                    // Finish button was clicked but commentsAndFiles didn't get loaded b/c it reset itself by Init(). Move to commentsAndFiles page to give the user a chance to reset/reload it.
                    SelectedIndex = (int)Tabs.AppendCommentsAndAttach;

                    EnableDisableShowHideTabs();

                    return;
                }
                else
                    await Finish();

                // Returning here skips the final EnableDisableShowHideTabs, which only the
                // template branch reaches after its load finishes.
                return;
            }


            EnableDisableShowHideTabs();
        }

        #endregion

        #region Button Handling

        /// <summary>
        /// Example: going back from Finish (7) with the email page collapsed lands on
        /// AppendCommentsAndAttach (5). Going back from 5 when both team pages are collapsed lands
        /// on DataEntry (2).
        /// </summary>
        public void MoveBack()
        {
            SelectedIndex--;

            // Email, Team Members and Execution Team are skipped going back when collapsed, in
            // reverse tab order.
            if (SelectedIndex == (int)Tabs.Email && vm_Email.Visibility == Visibility.Collapsed) // for users without access to the Email page, skip it.
                SelectedIndex--;

            if (SelectedIndex == (int)Tabs.TeamMembers && vm_SelectTeamMembers.Visibility == Visibility.Collapsed)
                SelectedIndex--;

            if (SelectedIndex == (int)Tabs.ExecutionTeam && vm_SelectExecTeam.Visibility == Visibility.Collapsed)
                SelectedIndex--;

            EnableDisableShowHideTabs();
        }

        /// <summary>
        /// Example: Next on DataEntry (2) for a user who is neither PC nor TL goes 3, then 4, then
        /// 5. The ExecutionTeam check comes before the TeamMembers check, so both collapsed pages
        /// are skipped in a single click.
        /// </summary>
        public void MoveNext()
        {
            SelectedIndex++;

            // skip the Email page if not eligible to open it
            if (SelectedIndex == (int)Tabs.Email && vm_Email.Visibility == Visibility.Collapsed)
                SelectedIndex++;

            // skip the ExecutionTeam page if not eligible to open it (PC)
            if (SelectedIndex == (int)Tabs.ExecutionTeam && vm_SelectExecTeam.Visibility == Visibility.Collapsed)
                SelectedIndex++;

            // skip the TeamMembers page if not eligible to open it (L4)
            if (SelectedIndex == (int)Tabs.TeamMembers && vm_SelectTeamMembers.Visibility == Visibility.Collapsed)
                SelectedIndex++;

            EnableDisableShowHideTabs();
        }

        #region Button handler - Finishing Raising an activity

        /// <summary>
        /// Builds the change sets, chooses at most one assignment target, uploads everything in one
        /// call, optionally opens the new activities, and reports the count. Any exception is shown
        /// as an error notification and Finished is not raised.
        /// </summary>
        public async Task Finish()
        {
            try
            {
                // show progress bar
                ProgressIsIndeterminate = true;
                ProgressHeader = "Raising...";
                ProgressVisibility = Visibility.Visible;

                // Upload raise activity
                List<ChangeSet> changesets = new List<ChangeSet>();
                // Option 1 gives exactly one change set carrying the ad-hoc description. Any other
                // option builds one change set per selected object, or none if the list is null.
                if (applicableResult.SelectedOption == 1) // ad-hoc report
                {
                    ChangeSet changeset = new ChangeSet();
                    changeset.DataChanges = vm_DataEntry.result.dataChanges;
                    changeset.Raising_Ruleset_id = selectTemplateResult.loadedTemplate.E;
                    changeset.Raising_Template_id = selectTemplateResult.loadedTemplate.id;
                    changeset.Project_id = GeneralContext.proj.id;
                    changeset.NewState = vm_Finish.ResultState;
                    changeset.Raising_Desc = applicableResult.AdhocDescription;

                    changesets.Add(changeset);
                }
                else if (applicableResult.SelectedObjects != null) // selected sim objs.
                {
                    // Example: three selected objects give three change sets. They share the same
                    // DataChanges instance and template ids, and differ only in object id and
                    // description.
                    foreach (Obj item in applicableResult.SelectedObjects)
                    {
                        ChangeSet changeset = new ChangeSet();
                        changeset.DataChanges = vm_DataEntry.result.dataChanges;
                        changeset.Raising_Ruleset_id = selectTemplateResult.loadedTemplate.E;
                        changeset.Raising_Template_id = selectTemplateResult.loadedTemplate.id;
                        changeset.Project_id = GeneralContext.proj.id;
                        changeset.NewState = vm_Finish.ResultState;
                        changeset.Raising_Desc = applicableResult.AdhocDescription;

                        changeset.Raising_SimObj_Manual_Id = item.id;
                        // Replaces the ad-hoc description assigned above with the object's own D
                        // value.
                        changeset.Raising_Desc = item.D;

                        changesets.Add(changeset);
                    }
                }

                // identifying which team(s) to flag an activity to
                ChangeSetPayload.enSpecialCircumstances spEnum = ChangeSetPayload.enSpecialCircumstances.None;
                int execution_team = 0;
                List<int> team_members = null;

                // A single execution team takes precedence over team members. When neither is set,
                // the assignment type stays None and both arguments stay at 0 and null.
                if (vm_SelectExecTeam != null && vm_SelectExecTeam.Items.Count == 1)
                {
                    // PC flagging to only ONE execution team
                    spEnum = ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam;
                    execution_team = vm_SelectExecTeam.Items[0].id;
                }
                else if (vm_SelectTeamMembers != null && vm_SelectTeamMembers.Items.Count > 0)
                {
                    // TL flags to Team Members
                    spEnum = ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers;

                    // Each item is cast to User, so a non-User item throws InvalidCastException.
                    // That exception ends in the catch below.
                    List<User> items = new List<User>();
                    foreach (Obj item in vm_SelectTeamMembers.Items)
                        items.Add((User)item);

                    team_members = await ChangeSetFunctions.ResolveAeUserIdsAsync(items);
                }
                else
                {
                    // do nothing since notification will be dealt with server side based on role (PC or TL)
                }

                // identifying which people to send email notifications to
                List<string> emails = vm_Email.GetSelectedEmails();

                // Uploads all change sets in one payload together with the comments, files,
                // assignment and email list, and keeps only the returned integer ids.
                var result_ids = (await UploadChangesetPayload.Go($"{GeneralContext.userTelbevex.D} has raised a new activity", changesets, "Raised", commentsAndFilesResult.Comments, commentsAndFilesResult.FileAdditions
                    , spEnum, execution_team, team_members, emails)).result_ints;

                // Opens one details window per returned id. Since OpenActivityWhenRaised is false
                // when more than one object was targeted, several windows are not normally opened.
                if (vm_Finish.OpenActivityWhenRaised == true && result_ids != null)
                    foreach (int result_id in result_ids)
                        OpenActivityDetails.Go(result_id);

                // A null or empty id list produces no success message, but Finished is still
                // raised below.
                if (result_ids != null && result_ids.Count == 1)
                {
                    Display.Notify("Success", "Activity has been raised successfully.", Display2.Category.Success);
                }
                else if (result_ids != null && result_ids.Count > 1)
                {
                    Display.Notify("Success", $"{result_ids.Count} activities have been raised successfully.", Display2.Category.Success);
                }


                Finished?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The progress bar is still hidden by the
                // finally block.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // hide progress bar
                ProgressVisibility = Visibility.Collapsed;
            }
        }

        #endregion

        #endregion
    }
}
