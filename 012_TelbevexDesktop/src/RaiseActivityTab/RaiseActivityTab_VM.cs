/*
 * Drives a WPF tab where the user picks an activity type, fills in the wizard panels and sends one
 * or more change sets to the server to raise activities. Selecting a picker row loads the full
 * template into _template, resets the panels and shows the configurator; cancelling or a completed
 * raise clears all of that and shows the empty state again. Status events from the Applies To
 * panel feed UpdateValidation, which recomputes the footer, the button label and whether each
 * command can run. A spreadsheet importer window can be opened against the current template; when
 * it closes having raised rows, it takes the same record-and-clear path as a normal raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.Business;
using static Telbevex.Base.Business.SpreadsheetImportRules;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.EmailDistribution;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.RaiseActivityPicker;
using Telbevex.Desktop.RaiseActivityTab.Import;
using Telbevex.Desktop.RaiseActivityWizard;
using Telbevex.Desktop.Properties;
using Telbevex.WpfInterop;
using Prism.Commands;

namespace Telbevex.Desktop.RaiseActivityTab
{
    /// <summary>
    /// Behind the Raise Activity tab: the picker chooses an activity type, the wizard parts
    /// configure it. Raise sends one change set per selected applicability object (or per
    /// description, in ad-hoc mode).
    /// </summary>
    public class RaiseActivityTab_VM : Base_VM
    {
        /// <summary>
        /// The loaded template for the chosen activity type, or null when nothing is chosen;
        /// CanRaise, CanImportRows, OnRaise and the change-set builders all check this before doing
        /// any work.
        /// </summary>
        private ActivityTemplate _template;

        public ActivityPicker_VM Picker { get; }

        /// <summary>
        /// The wizard panels are created once with the tab and reused for every template;
        /// SelectTemplateAsync and OnCancel reset them instead of replacing them, so any bindings
        /// to these instances stay valid.
        /// </summary>
        public DataEntry_VM vm_DataEntry { get; } = new();
        public AppliesTo_VM vm_AppliesTo { get; } = new();
        public SelectTeams_VM vm_SelectExecTeam { get; } = new(Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion);
        public SelectTeamMembers_VM vm_SelectTeamMembers { get; } = new();
        public RaiseComments_VM vm_Comments { get; } = new();
        public EmailDistributionControl_VM vm_Email { get; } = new(Rel_Email_Parent_User.enAlertType.RaisingAnActivity);
        public Finish_VM vm_Finish { get; } = new();

        /// <summary>Raised when the configuration is cancelled or cleared.</summary>
        public event EventHandler CloseRequested;

        public DelegateCommand RaiseCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand<string> ImportRowsCommand { get; }

        public RaiseActivityTab_VM()
        {
            Picker = new ActivityPicker_VM();
            Picker.TemplateSelected += OnTemplateSelected;

            // Lets the Applies To panel open the importer itself; passing null opens or focuses
            // the window without running any paste, open or template action.
            vm_AppliesTo.SpreadsheetRequested = () => OnImportRows(null);

            // The async lambda is not awaited by the command, so OnRaise catches its own
            // exceptions; CanRaise is only re-queried when UpdateValidation calls
            // RaiseCanExecuteChanged.
            RaiseCommand = new DelegateCommand(async () => await OnRaise(), () => CanRaise);
            CancelCommand = new DelegateCommand(OnCancel);
            ImportRowsCommand = new DelegateCommand<string>(OnImportRows, _ => CanImportRows);

            // Without this hook, changes made in the Applies To panel would not re-enable the
            // Raise button or update the footer.
            vm_AppliesTo.StatusChanged += (s, e) => UpdateValidation();

            ConfiguratorVisibility = Visibility.Collapsed;
            EmptyStateVisibility = Visibility.Visible;
        }

        #region Validation (the wizard's Applies To result drives the footer)

        /// <summary>
        /// Both conditions are needed: a template chosen and an Applies To result the panel reports
        /// as OK.
        /// </summary>
        public bool CanRaise => _template != null && vm_AppliesTo.IsOk;

        private string _raiseValidationMessage = "";
        public string RaiseValidationMessage
        {
            get => _raiseValidationMessage;
            set { _raiseValidationMessage = value; RaisePropertyChanged(); }
        }

        private Visibility _raiseValidationVisibility = Visibility.Collapsed;
        public Visibility RaiseValidationVisibility
        {
            get => _raiseValidationVisibility;
            set { _raiseValidationVisibility = value; RaisePropertyChanged(); }
        }

        private string _raiseFooterText = "";
        public string RaiseFooterText
        {
            get => _raiseFooterText;
            // RaiseFooterVisibility is computed from this field, so it has to be re-announced here
            // or the footer would keep its old visibility.
            set { _raiseFooterText = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(RaiseFooterVisibility)); }
        }

        public Visibility RaiseFooterVisibility => !string.IsNullOrEmpty(_raiseFooterText) ? Visibility.Visible : Visibility.Collapsed;

        private string _raiseButtonText = "Raise activity";
        /// <summary>Label of the primary action button — follows the wizard's Applies To result.</summary>
        public string RaiseButtonText
        {
            get => _raiseButtonText;
            set { _raiseButtonText = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Recomputes every footer-related property from _template and the Applies To panel. With a
        /// template chosen and the spreadsheet option selected but not OK, no validation message is
        /// shown, while the footer text still comes from the panel, because the importer supplies
        /// the rows. Without a template, all three texts are cleared and the button goes back to
        /// its default label.
        /// </summary>
        private void UpdateValidation()
        {
            if (_template == null)
            {
                RaiseValidationMessage = "";
                RaiseValidationVisibility = Visibility.Collapsed;
            }
            else if (!vm_AppliesTo.IsOk && !vm_AppliesTo.IsSpreadsheetOption)
            {
                // Only reached when a template is chosen, the panel is not OK and the spreadsheet
                // option is not selected, so the message explains why Raise is disabled.
                RaiseValidationMessage = vm_AppliesTo.ValidationMessage;
                RaiseValidationVisibility = Visibility.Visible;
            }
            else
            {
                RaiseValidationMessage = "";
                RaiseValidationVisibility = Visibility.Collapsed;
            }

            RaiseFooterText = _template != null && (vm_AppliesTo.IsOk || vm_AppliesTo.IsSpreadsheetOption)
                ? vm_AppliesTo.FooterText
                : "";

            RaiseButtonText = _template == null ? "Raise activity" : vm_AppliesTo.RaiseButtonText;

            // The import visibility and command are refreshed after the Raise command because all
            // of them depend on the same _template and Applies To state.
            RaiseCommand.RaiseCanExecuteChanged();
            ImportRowsVisibility = CanImportRows ? Visibility.Visible : Visibility.Collapsed;
            ImportRowsCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Configurator header

        private string _selectedTemplateName = "";
        public string SelectedTemplateName { get => _selectedTemplateName; set { _selectedTemplateName = value; RaisePropertyChanged(); } }

        private string _selectedTemplateVerb = "";
        public string SelectedTemplateVerb { get => _selectedTemplateVerb; set { _selectedTemplateVerb = value; RaisePropertyChanged(); } }

        private Visibility _verbVisibility = Visibility.Collapsed;
        public Visibility VerbVisibility { get => _verbVisibility; set { _verbVisibility = value; RaisePropertyChanged(); } }

        private Visibility _configuratorVisibility = Visibility.Collapsed;
        public Visibility ConfiguratorVisibility { get => _configuratorVisibility; set { _configuratorVisibility = value; RaisePropertyChanged(); } }

        private Visibility _emptyStateVisibility = Visibility.Visible;
        public Visibility EmptyStateVisibility { get => _emptyStateVisibility; set { _emptyStateVisibility = value; RaisePropertyChanged(); } }

        /// <summary>
        /// An async void handler cannot pass exceptions to the event source, so failures are caught
        /// here and shown to the user.
        /// </summary>
        private async void OnTemplateSelected(object sender, RaiseActivityOptionRow row)
        {
            try { await SelectTemplateAsync(row); }
            catch (Exception ex) { Display.Notify("Error", ex.Message, Display2.Category.Error); }
        }

        /// <summary>
        /// Order matters: the old importer is closed, the full template is fetched, then the panels
        /// are reset and DataEntry is initialised with the new template before validation runs. If
        /// the fetch throws, the earlier template and panel state stay as they were and the finally
        /// block still clears the busy indicator.
        /// </summary>
        private async Task SelectTemplateAsync(RaiseActivityOptionRow row)
        {
            try
            {
                // A row without a template is ignored and the current configuration is left
                // unchanged.
                if (row?.Template == null) return;

                // The importer was built for the previous template's mapping and must not stay
                // linked to the new one.
                CloseImportWindow();
                Update_Busy_Status(true, "Loading…");
                // The picker row only carries a reference; the attributes that DataEntry and the
                // importer mapping need come from this fetched template.
                _template = await new SelectTemplate_Result(row.Template).Template_get();

                SelectedTemplateName = row.Name;
                SelectedTemplateVerb = row.Verb ?? "";
                VerbVisibility = string.IsNullOrWhiteSpace(row.Verb) ? Visibility.Collapsed : Visibility.Visible;

                // Applies To, comments and both team selections are cleared so that nothing chosen
                // for the previous activity type carries over into the new raise.
                vm_AppliesTo.Reset();
                vm_Comments.Reset();
                vm_SelectExecTeam.SetResult(new List<Obj>());
                vm_SelectTeamMembers.SetResult(new List<Obj>());

                vm_DataEntry.Init(_template);
                await vm_Email.InitAsync();

                ConfiguratorVisibility = Visibility.Visible;
                EmptyStateVisibility = Visibility.Collapsed;
                UpdateValidation();
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        #endregion

        #region Cancel / Raise

        /// <summary>
        /// Puts the tab back into its waiting state: template cleared, panels reset, picker
        /// selection removed and the empty-state view shown. It then raises CloseRequested, so a
        /// successful raise, which ends here through RecordRaiseAndClear, also fires that event.
        /// </summary>
        private void OnCancel()
        {
            CloseImportWindow();
            _template = null;
            vm_AppliesTo.Reset();
            vm_Comments.Reset();
            vm_SelectExecTeam.SetResult(new List<Obj>());
            vm_SelectTeamMembers.SetResult(new List<Obj>());
            Picker.ClearSelection();

            SelectedTemplateName = "";
            SelectedTemplateVerb = "";
            VerbVisibility = Visibility.Collapsed;
            ConfiguratorVisibility = Visibility.Collapsed;
            EmptyStateVisibility = Visibility.Visible;

            UpdateValidation();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the shared payload, turns the current selection into change sets, sends them, and
        /// only clears the form once the server returns at least one raised id. On a failed or
        /// unconfirmed raise the entries are kept so the user can try again.
        /// </summary>
        private async Task OnRaise()
        {
            // Guards against a command invoked after the state changed, since CanExecute is only
            // re-checked when UpdateValidation runs.
            if (!CanRaise || _template == null) return;

            try
            {
                var args = await BuildRaisePayloadArgsAsync();
                // A null payload means the comments panel gave no result, so nothing is sent; the
                // finally block still clears the busy indicator.
                if (args == null) return;

                Update_Busy_Status(true, "Raising…");
                var dataEntryResult = vm_DataEntry.GetResult();

                // One change set per applicability object for a fleet activity; ad-hoc mode
                // gives one change set per description. The server raises one activity for each.
                var changes = new List<Telbevex.Base.CompositeObjects.ChangeSet>();

                // Both branches put the same data-entry changes and payload state into each change
                // set; only the per-object branch sets Raising_SimObj_Manual_Id.
                if (vm_AppliesTo.SelectedOption == 1)
                {
                    foreach (var d in vm_AppliesTo.AdhocDescriptions)
                        changes.Add(NewDescriptionChangeSet(d, dataEntryResult.dataChanges, args));
                }
                else
                {
                    foreach (var obj in vm_AppliesTo.SelectedObjects)
                    {
                        changes.Add(new Telbevex.Base.CompositeObjects.ChangeSet
                        {
                            DataChanges = dataEntryResult.dataChanges,
                            Raising_Ruleset_id = _template.E,
                            Raising_Template_id = _template.id,
                            Project_id = GeneralContext.proj.id,
                            NewState = args.NewState,
                            Raising_SimObj_Manual_Id = obj.id,
                            Raising_Desc = obj.D,
                        });
                    }
                }

                // A server that answers 2xx without actually raising anything leaves this
                // list null or empty — treat that as a failure, and say so rather than
                // claiming a success and clearing a form we never filled in.
                bool openWhenRaised = changes.Count <= 1;
                // Example: three selected objects give three change sets, so openWhenRaised is
                // false; if three ids come back, no detail windows open and the message reads "3
                // activities have been raised successfully."
                var raisedIds = (await SendRaiseAsync(changes, args))?.result_ints;
                if (raisedIds == null || raisedIds.Count == 0)
                {
                    Display.Notify("Activity not raised",
                        "The server did not confirm the raise, so nothing was created. Your entries are kept; try again.",
                        Display2.Category.Error);
                    return;
                }

                // Detail windows are only opened for single raises, to avoid opening one window
                // per activity in a bulk raise.
                if (openWhenRaised)
                {
                    foreach (var id in raisedIds) OpenActivityDetails.Go(id);
                }

                if (raisedIds.Count == 1)   Display.Notify("Success", "Activity has been raised successfully.", Display2.Category.Success);
                else                        Display.Notify("Success", $"{raisedIds.Count} activities have been raised successfully.", Display2.Category.Success);

                // Only reached after a confirmed raise; it stores the template as recent and then
                // clears the tab through OnCancel.
                RecordRaiseAndClear();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        /// <summary>Pulls together the bits every raised change set carries. Null when the comments and files give no result.</summary>
        public async Task<RaisePayloadArgs> BuildRaisePayloadArgsAsync()
        {
            // Read first, because a null result stops the whole raise before any team or member
            // lookup happens.
            var commentsAndFiles = vm_Comments.GetResults();
            if (commentsAndFiles == null) return null;

            // A team counts as selected only when exactly one is chosen; with two teams,
            // teamSelected is false and the member selection is checked instead.
            bool teamSelected   = vm_SelectExecTeam.Items != null && vm_SelectExecTeam.Items.Count == 1;
            bool membersSelected = vm_SelectTeamMembers.Items != null && vm_SelectTeamMembers.Items.Count > 0;

            // Picks the finish outcome from the user's role and selections: PC with one team gives
            // PC_RaiseAndAssign, TL with any members gives TL_RaiseAndAssign, and a role that is
            // neither PC nor TL always gives TM_Raise.
            var finishResult = vm_Finish.IsPC ? (teamSelected ? Finish_VM.FinishClickResult.PC_RaiseAndAssign : Finish_VM.FinishClickResult.PC_Raise)
                             : vm_Finish.IsTL ? (membersSelected ? Finish_VM.FinishClickResult.TL_RaiseAndAssign : Finish_VM.FinishClickResult.TL_Raise)
                             : Finish_VM.FinishClickResult.TM_Raise;
            // The record below takes vm_Finish.ResultState, which is read only after this
            // SetResult call.
            vm_Finish.SetResult(finishResult);

            var special = ChangeSetPayload.enSpecialCircumstances.None;
            int targetParentAe = 0;
            List<int> targetUserIds = null;
            // The assignment depends only on the selections, not on the role: a chosen team wins
            // over members, and with neither, Special stays None and both targets stay empty.
            if (teamSelected)
            {
                special = ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam;
                targetParentAe = vm_SelectExecTeam.Items[0].id;
            }
            else if (membersSelected)
            {
                special = ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers;
                var members = new List<User>();
                foreach (var m in vm_SelectTeamMembers.Items) members.Add((User)m);
                // Member objects are cast to User and resolved to ids asynchronously; a selected
                // item that is not a User throws here, and OnRaise shows that as an error.
                targetUserIds = await ChangeSetFunctions.ResolveAeUserIdsAsync(members);
            }

            return new RaisePayloadArgs(vm_Finish.ResultState, special, targetParentAe, targetUserIds,
                                        vm_Email.GetSelectedEmails(), commentsAndFiles.Comments, commentsAndFiles.FileAdditions);
        }

        /// <summary>
        /// Builds the ad-hoc change set for one description: the same fields as the per-object set
        /// in OnRaise, but with no applicability object id.
        /// </summary>
        public Telbevex.Base.CompositeObjects.ChangeSet NewDescriptionChangeSet(string desc, List<Tuple2_IntString> dataChanges,
                                                                            RaisePayloadArgs args)
        {
            if (_template == null)
                throw new InvalidOperationException("No activity type is selected.");

            return new Telbevex.Base.CompositeObjects.ChangeSet
            {
                DataChanges = dataChanges,
                Raising_Ruleset_id = _template.E,
                Raising_Template_id = _template.id,
                Project_id = GeneralContext.proj.id,
                NewState = args.NewState,
                Raising_Desc = desc,
            };
        }

        /// <summary>Sends the given change sets through the raise pipeline.</summary>
        public Task<Telbevex.Base.TrafficRouterCallInfo> SendRaiseAsync(List<Telbevex.Base.CompositeObjects.ChangeSet> changes, RaisePayloadArgs args)
            => UploadChangesetPayload.Go(
                emailSubject:         GeneralContext.userTelbevex.D + " has raised a new activity",
                changes:              changes,
                ude_systemComments:   "Raised",
                ude_userComments:     args.Comments,
                ude_fileAdditions:    args.FileAdditions,
                SpecialCircumstances: args.Special,
                targetParentAE:       args.TargetParentAE,
                targetUserAeIds:      args.TargetUserAeIds,
                emails:               args.Emails);

        /// <summary>
        /// Remembers the raised template in recent raises (per project, see
        /// <see cref="RecentRaiseStore"/>), then returns to its cleared, waiting state as if cancelled.
        /// </summary>
        public void RecordRaiseAndClear()
        {
            // Without a template there is nothing to record, and the tab is left as it is without
            // clearing.
            if (_template == null) return;

            try
            {
                // RecentRaiseStore.Add takes the stored value and returns an updated one keyed by
                // project and template id; it is saved right away so the picker can reload its
                // recents from it.
                Settings.Default.RecentRaiseTemplates = RecentRaiseStore.Add(
                    Settings.Default.RecentRaiseTemplates,
                    GeneralContext.proj.id,
                    _template.id);

                Settings.Default.Save();
                Picker.RefreshRecents();
            }
            catch (Exception) { /* recents are a convenience only */ }

            // Runs even when storing recents failed, so a confirmed raise always ends with a
            // cleared form.
            OnCancel();
        }

        #endregion

        #region Spreadsheet importer

        /// <summary>Whether the current configuration can spread rows across activities.</summary>
        public bool CanImportRows => _template != null && vm_AppliesTo.IsSpreadsheetOption;

        private Visibility _importRowsVisibility = Visibility.Collapsed;
        public Visibility ImportRowsVisibility { get => _importRowsVisibility; set { _importRowsVisibility = value; RaisePropertyChanged(); } }

        /// <summary>
        /// At most one importer window exists; both fields are set together when it opens and
        /// nulled together in its Closed handler.
        /// </summary>
        private ImportActivitiesWindow _importWindow;
        private ImportActivities_VM _importVm;

        /// <summary>
        /// The action string picks what the importer does first: "paste", "open" or "template".
        /// Null or any other value just opens or focuses the window. Nothing happens unless
        /// CanImportRows holds.
        /// </summary>
        private void OnImportRows(string action)
        {
            if (!CanImportRows || _template == null) return;

            try
            {
                // A new window is built from the current template's attributes; an existing one is
                // only activated, so an action runs against the window already open.
                if (_importWindow == null || _importVm == null)
                {
                    var mapping = SpreadsheetImportRules.FromTemplate(_template.TemplateAtts);

                    _importVm = new ImportActivities_VM(this, SelectedTemplateName, SelectedTemplateVerb, mapping);
                    _importWindow = new ImportActivitiesWindow(_importVm);

                    // Pin it to the Raise workspace rather than floating over the whole app.
                    var owner = Application.Current.Windows.OfType<RaiseActivityWindow>().FirstOrDefault(w => w.IsActive)
                             ?? Application.Current.Windows.OfType<RaiseActivityWindow>().FirstOrDefault();
                    // WPF throws when Owner is set to a window that has never been shown, so
                    // ownership is only set once the owner has a native handle.
                    if (owner != null && new System.Windows.Interop.WindowInteropHelper(owner).Handle != IntPtr.Zero)
                        _importWindow.Owner = owner;

                    // The raised count is read before the fields are nulled. Nulling them first
                    // means the OnCancel call inside RecordRaiseAndClear finds no window and does
                    // not try to close the one already closing.
                    _importWindow.Closed += (_, _) =>
                    {
                        int raised = _importVm?.RaisedCount ?? 0;
                        _importWindow = null;
                        _importVm = null;

                        // If no rows were raised, only the spreadsheet choice is cleared, so the
                        // template and the other panel entries stay for another try.
                        if (raised > 0) RecordRaiseAndClear();
                        else if (vm_AppliesTo.IsSpreadsheetOption) vm_AppliesTo.ClearChoice();
                    };

                    _importWindow.Show();
                }
                else
                {
                    _importWindow.Activate();
                }

                switch (action)
                {
                    case "paste":    _importVm.PasteCommand.Execute(null);       break;
                    case "open":     _importVm.OpenCommand.Execute(null);       break;
                    case "template": _importVm.SaveTemplateCommand.Execute(null);  break;
                }
            }
            catch (Exception ex) { Display.Notify("Error", ex.Message, Display2.Category.Error); }
        }

        /// <summary>Closes the importer — used when switching template, it belongs to the old one.</summary>
        private void CloseImportWindow()
        {
            // A local copy is used so that the Closed handler, which nulls _importWindow during
            // Close, does not change the reference being closed.
            var w = _importWindow;
            // An importer in the middle of raising stays open, even when the template changes, so
            // a running batch is not cut off.
            if (w == null || _importVm?.IsRaising == true) return;
            try { w.Close(); } catch (Exception) { }
        }

        #endregion

        #region What the importer fills in per row

        /// <summary>
        /// Describes what the configured activity raises as, for one spreadsheet row.
        /// </summary>
        public SpreadsheetImportRules.RaiseDefaults DescribeRaiseDefaults()
        {
            // Uses the same team and member tests as BuildRaisePayloadArgsAsync, so the summary
            // matches what a direct raise would send.
            bool teamSelected    = vm_SelectExecTeam.Items != null && vm_SelectExecTeam.Items.Count == 1;
            bool membersSelected = vm_SelectTeamMembers.Items != null && vm_SelectTeamMembers.Items.Count > 0;

            // This mirrors the branches of BuildRaisePayloadArgsAsync, but as the state each row will
            // end in. For example, PC with one team gives PC_AllocatedTo_TL, and PC with no team gives
            // PC_Created. Other roles use vm_Finish.ResultState as it currently stands.
            var state = vm_Finish.IsPC ? (teamSelected ? ActivityInstance.State.PC_AllocatedTo_TL : ActivityInstance.State.PC_Created)
                      : vm_Finish.IsTL ? (membersSelected ? ActivityInstance.State.TL_AssignedTo_TM : ActivityInstance.State.PC_AllocatedTo_TL)
                      : vm_Finish.ResultState;

            // TeamMembers is zero whenever a team is chosen, because a chosen team takes priority
            // as the assignment target; the file, email and comment values are zero, zero and
            // false when their sources are null or blank.
            return new SpreadsheetImportRules.RaiseDefaults(
                StateName:     SpreadsheetImportRules.StateWord(state),
                ExecutionTeam: teamSelected ? vm_SelectExecTeam.Items[0].D : null,
                TeamMembers:   membersSelected && !teamSelected ? vm_SelectTeamMembers.Items.Count : 0,
                Files:         vm_Comments.Files?.Count ?? 0,
                CopiedIn:      vm_Email.GetSelectedEmails()?.Count ?? 0,
                HasComment:    !string.IsNullOrWhiteSpace(vm_Comments.Comments));
        }

        #endregion

        /// <summary>What every raised change set carries besides its data changes.</summary>
        public sealed record RaisePayloadArgs(
            ActivityInstance.State NewState,
            ChangeSetPayload.enSpecialCircumstances Special,
            int TargetParentAE,
            List<int> TargetUserAeIds,
            List<string> Emails,
            string Comments,
            List<FileAddition> FileAdditions);

        /// <summary>Selects the activity with the given ruleset and opens the spreadsheet importer for it.</summary>
        public async Task StartImportAsync(int? rulesetId)
        {
            // The picker's rows must be loaded before FindByRuleset can match; a null or unmatched
            // ruleset id leaves the tab unchanged.
            await Picker.EnsureLoadedAsync();
            var row = rulesetId is int id ? Picker.FindByRuleset(id) : null;
            if (row == null) return;

            Picker.Highlight(row);
            // This runs before SetSpreadsheet and OnImportRows because CanImportRows needs
            // _template to be loaded; without it, OnImportRows would return without opening
            // anything.
            await SelectTemplateAsync(row);
            vm_AppliesTo.SetSpreadsheet();
            OnImportRows(null);
        }
    }
}
