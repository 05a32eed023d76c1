/*
 * Loads one activity into the window's panes and protects the user's unsaved edits. ReloadAsync
 * rebuilds the view model and then each pane in turn. CheckDraftAsync then weighs any stored draft
 * against the fresh load and starts a three-second timer, whose ticks store the edits through
 * SaveDraftAsync. A close or an asking refresh goes through ConfirmLeaveAsync, which discards,
 * saves through the role's menu status, or stays. Shared flags stop reloads and draft saves from
 * overlapping, and stop work once the window has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using CustomChromeLibrary;
using Telbevex.Base;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;
using Telbevex.Desktop.ActivityDetails.Drafts;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.Interop;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails.Data;
using Telbevex.UI.Core.ActivityDetails.Drafts;
using Telbevex.UI.Core.Features;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// The activity details window: status and data sections, workflow steps, alerts, EVMS,
    /// history, attachments and QR code of one activity, with its menu. Unsaved edits are kept
    /// as a draft while the window is open and asked about before a close or a refresh.
    /// </summary>
    public partial class ActivityDetailsWindow2 : CustomChromeWindow
    {
        /// <summary>Set once leaving was answered, so the close that follows does not ask again.</summary>
        bool _leaveConfirmed;
        /// <summary>
        /// Set when the window closes. Loads and the draft timer stop at their next check of it.
        /// </summary>
        bool _closed;
        /// <summary>
        /// _reloading marks a ReloadAsync that is running. _reloadAgain makes that call loop once
        /// more, rather than start a second load at the same time.
        /// </summary>
        bool _reloading;
        bool _reloadAgain;
        /// <summary>
        /// Makes a tick skip its save while the previous draft save is still awaiting the store.
        /// </summary>
        bool _savingDraft;

        /// <summary>The draft last stored for this activity, the base of the next one.</summary>
        ActivityDraft _draft;
        /// <summary>
        /// The field=value text of the last stored draft. When the text is unchanged, the store
        /// write is skipped.
        /// </summary>
        string _draftSignature;
        /// <summary>The user left the stored draft for later: it is not deleted until they edit.</summary>
        bool _keepStoredDraft;
        /// <summary>
        /// The timer is started after each draft check if data entry is enabled. It is stopped on
        /// reload, on close and when the draft is deleted.
        /// </summary>
        readonly DispatcherTimer _draftTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public ActivityDetailsWindow2()
        {
            InitializeComponent();
            btnMenu.Click += OnBtnMenu_Click;
            btnResequence.Click += OnBtnResequence_Click;
            Closing += OnClosing;
            Closed += (s, e) => { _closed = true; _draftTimer.Stop(); };
            // Each tick awaits a draft save, and SaveDraftAsync catches and traces its own
            // failures.
            _draftTimer.Tick += async (s, e) => await SaveDraftAsync();
        }

        /// <summary>
        /// These accessors propagate null, so each one returns null before DataContext is set.
        /// </summary>
        ActivityDetails_VM vm => DataContext as ActivityDetails_VM;
        public ActivityFullyLoaded afl => vm?.afl;
        public ActivityInstance Activity => afl?.Activity;
        PaginatedDataSections_VM sections => vm?.status_and_data_vm?.sections_vm;

        /// <summary>Sizes and places the window; the activity loads once the window is shown.</summary>
        public void Init()
        {
            var work = SystemParameters.WorkArea;
            // The first argument is null, so the opening size comes from the work area and the
            // window's minimum size.
            var (width, height) = DetailsWindowSizeRules.OpenSize(null, work.Width, work.Height, MinWidth, MinHeight);
            Width = width;
            Height = height;
            // The window is placed next to the owner only when the owner is loaded and in normal
            // state. Otherwise the window's own startup location stands.
            if (Owner != null && Owner.IsLoaded && Owner.WindowState == WindowState.Normal)
            {
                var (left, top) = DetailsWindowSizeRules.OpenPlace(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight,
                    work.Left, work.Top, work.Width, work.Height, width, height);
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = left;
                Top = top;
            }
            // The task is discarded, and ReloadAsync reports its own errors.
            Loaded += (s, e) => _ = ReloadAsync();
        }

        /// <summary>Reloads the activity from its stored state, without asking.</summary>
        public void Refresh()
        {
            _ = ReloadAsync();
        }

        /// <summary>Reloads the activity once unsaved edits are saved or discarded.</summary>
        public async Task RefreshAfterAskingAsync()
        {
            // The reload runs only if leaving is allowed. If the user stays, the edits and the
            // current view are kept.
            if (await ConfirmLeaveAsync(UnsavedChangesRules.Leaving.Refresh))
                Refresh();
        }

        /// <summary>The open activity's pending edits, as one change set.</summary>
        public List<ChangeSet> GetChanges()
        {
            // Needs a loaded activity, because Activity is null before the first load. Missing
            // sections give empty change lists.
            var cs = new ChangeSet
            {
                Activity_id = Activity.id,
                temp_ai_loaded = Activity,
                DataChanges = sections?.GetChanges() ?? new List<Tuple2_IntString>(),
                DataSignoffs = sections?.GetDataSignoffs() ?? new List<Tuple2_BoolInt>(),
            };
            return new List<ChangeSet> { cs };
        }

        async Task ReloadAsync()
        {
            // A reload asked for while one runs is done once that one ends.
            if (_reloading)
            {
                _reloadAgain = true;
                return;
            }
            _reloading = true;
            try
            {
                // Loops while another reload was asked for during the pass, so any number of
                // requests during one load lead to one extra pass. Example: three refreshes during
                // a load give exactly one more load.
                do
                {
                    _reloadAgain = false;
                    // Draft saving pauses while loading, and CheckDraftAsync starts the timer
                    // again at the end of the pass.
                    _draftTimer.Stop();
                    var model = vm;
                    // A window that closed during an await, or one that has no view model, stops
                    // here. The finally block still clears the reload flag.
                    if (model == null || _closed) return;

                    model.Reset();
                    await model.Init_ActivityFullyLoaded();
                    // An activity that failed to load ends the pass without a message.
                    if (_closed || !model.IsActivityValid) return;

                    var ai = Activity;
                    Title = ai.D;
                    txtTitle.Text = ai.D;

                    var sd = model.status_and_data_vm;
                    // Removing the handler before adding it keeps a single subscription, however
                    // often the same view model is reloaded.
                    sd.RequiresRefresh -= OnChildRequiresRefresh;
                    sd.RequiresRefresh += OnChildRequiresRefresh;
                    await sd.Init_1_Status(afl);
                    await sd.Init_2_Data(afl.isActivityDataEntryEnabled, true);
                    // Clearing DataContext first makes the details view rebind, even when sd is
                    // the same object as before.
                    actDetails.DataContext = null;
                    actDetails.DataContext = sd;
                    stepper.DataContext = sd.status_vm;

                    await LoadAlertsAsync();

                    bool evmsOn = FeatureGate.IsEnabled(AppFeature.Evms);
                    tiEvms.Visibility = evmsOn ? Visibility.Visible : Visibility.Collapsed;
                    // The EVMS pane gets 0 for a missing project or missing booked hours, and gets
                    // Unset when the ruleset gives no technique.
                    if (evmsOn)
                        await evms.LoadInstanceAsync(ai.id, GeneralContext.projAE?.id ?? 0, ai.ActualHours ?? 0,
                            afl.ActivityRuleset?.EvmsTechnique ?? EvTechnique.Unset, ai.C);

                    await historyList.InitAsync(ai, true);
                    await attachmentsList.InitAsync(ai, true);

                    // The QR code of the first barcode field that holds a value.
                    var bc = ai.InstanceAtts?.FirstOrDefault(a => a.C == DataAtt.DataTypes.Barcode && a.DataRec != null);
                    tiBarcode.Visibility = bc != null ? Visibility.Visible : Visibility.Collapsed;
                    if (bc != null)
                        await barcode.Init(bc, afl.isActivityDataEntryEnabled);

                    // The draft check runs last, so it compares against the fields that were just
                    // loaded.
                    await CheckDraftAsync();
                }
                while (_reloadAgain && !_closed);
            }
            catch (Exception ex)
            {
                // A failure is shown to the user and ends the loop, so a reload asked for during
                // the pass does not run.
                Display.Notify("Error Loading Activity", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Cleared in finally, so an error or an early return never leaves later reloads
                // blocked.
                _reloading = false;
            }
        }

        async Task LoadAlertsAsync()
        {
            // When the activity needs no alert, the alert pane is removed and hidden, so a pane
            // left over from an earlier load does not stay.
            if (!AlertsViewModel.NeedsAlert(Activity.E))
            {
                vm.alerts_vm = null;
                alertsControl.DataContext = null;
                alertsControl.Visibility = Visibility.Collapsed;
                return;
            }
            var alerts = new AlertsViewModel(afl, CoreServices.Session, GeneralContext.Tools, Tools.AE, CoreServices.Dispatcher, CoreServices.Notifications);
            // A new alerts model is built on each load. Its RequiresRefresh leads to the same
            // asking refresh as the data sections.
            alerts.RequiresRefresh += OnChildRequiresRefresh;
            await alerts.Init();
            vm.alerts_vm = alerts;
            alertsControl.DataContext = alerts;
            alertsControl.Visibility = Visibility.Visible;
        }

        void OnChildRequiresRefresh(object sender, EventArgs e)
        {
            // A child's request for a refresh goes through the unsaved-changes check before the
            // reload.
            _ = RefreshAfterAskingAsync();
        }

        async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (Activity == null) return;
            var menu = new ContextFunctions.Menu(this) { PlacementTarget = btnMenu, Placement = PlacementMode.Bottom };
            // The menu opens only if preparing it for this activity succeeded.
            if (await menu.PrepForPopupAsync(new List<ActivityInstance> { Activity }))
                menu.IsOpen = true;
        }

        /// <summary>
        /// Loads a separate attachments model to check for attachments before the dialog opens. The
        /// attachments pane reloads only when the dialog returns true.
        /// </summary>
        async void OnBtnResequence_Click(object sender, RoutedEventArgs e)
        {
            if (Activity == null) return;
            var attachments = new AttachmentsViewModel(Tools.AE, CoreServices.Files, CoreServices.Session, CoreServices.Dialogs,
                CoreServices.Notifications, CoreServices.Navigator, CoreServices.Attachments);
            await attachments.LoadAsync(Activity);
            if (!attachments.HasAttachments)
            {
                Display.Notify("Attachments", "This activity has no attachments.", Display2.Category.Info);
                return;
            }
            if (ModalDialog.Show(new ResequenceAttachmentsWindow(attachments), this) == true)
                await attachmentsList.InitAsync(Activity, true);
        }

        #region Unsaved changes

        void OnClosing(object sender, CancelEventArgs e)
        {
            // MustAsk decides from the unsaved count and the confirmed flag. When it returns
            // false, the close goes ahead.
            if (!UnsavedChangesRules.MustAsk(ActivityDraftForm.UnsavedCount(sections), _leaveConfirmed)) return;

            // Asked after the close is called off; a yes closes again.
            e.Cancel = true;
            // The question is posted to the dispatcher so that it can be awaited. On a yes,
            // _leaveConfirmed is set before Close, and MustAsk gets that flag on the second close.
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (await ConfirmLeaveAsync(UnsavedChangesRules.Leaving.Close))
                {
                    _leaveConfirmed = true;
                    Close();
                }
            }));
        }

        /// <summary>True when leaving may go ahead: nothing unsaved, or saved, or discarded.</summary>
        async Task<bool> ConfirmLeaveAsync(UnsavedChangesRules.Leaving leaving)
        {
            int changed = ActivityDraftForm.UnsavedCount(sections);
            // Passes false for the confirmed flag, so an earlier answer does not skip this
            // question.
            if (!UnsavedChangesRules.MustAsk(changed, false)) return true;

            // Any choice other than Discard or Save keeps the window as it is.
            switch (UnsavedChangesWindow.Ask(this, changed, leaving))
            {
                case UnsavedChangesRules.Choice.Discard:
                    // Discard deletes the stored draft but leaves the fields as they are; the
                    // caller then reloads or closes.
                    await DeleteDraftAsync();
                    return true;
                case UnsavedChangesRules.Choice.Save:
                    // The draft is deleted only after a confirmed save. A save that fails keeps
                    // the draft, and the user is told.
                    if (await SaveChangesAsync())
                    {
                        await DeleteDraftAsync();
                        return true;
                    }
                    Display.Notify(UnsavedChangesRules.Caption, UnsavedChangesRules.NotSaved(leaving), Display2.Category.Error);
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>Saves the edits through the role's "Save" status entry of the menu; true when it went through.</summary>
        async Task<bool> SaveChangesAsync()
        {
            // Takes the first status in the current role's catalogue whose context is one of the
            // three add-additional-info contexts. With no catalogue or no match, nothing is saved.
            var save = ContextFunctions.Menu.StatusCatalogue(App.CurrentRole)?.OfType<DestinationStatus_WPF>().FirstOrDefault(ds =>
                ds.context == DestinationStatus_Base.enContext.PCAddAdditionalInfo
                || ds.context == DestinationStatus_Base.enContext.TLAddAdditionalInfo
                || ds.context == DestinationStatus_Base.enContext.TMAddAdditionalInfo);
            if (save == null) return false;

            var menu = new ContextFunctions.Menu(this);
            await menu.PrepForPopupAsync(new List<ActivityInstance> { Activity });
            var function = new ChangeStatusFunction(menu, save);
            // The status change can fail its validity check. WasConfirmed tells whether the user
            // went through with it.
            if (!await function.IsValidAsync()) return false;
            await function.GoAsync();
            return function.WasConfirmed;
        }

        #endregion

        #region Drafts

        /// <summary>
        /// The draft is keyed by user, project and activity ids, each 0 when unknown; IsValid
        /// decides whether drafts are used at all.
        /// </summary>
        ActivityDraftKey DraftKey => new ActivityDraftKey(CoreServices.Session.UserTelbevex?.id ?? 0, CoreServices.Session.Project?.id ?? 0, vm?.activity_id ?? 0);

        /// <summary>After each load: offers a draft left from an earlier session, then keeps the draft while editing.</summary>
        async Task CheckDraftAsync()
        {
            // Cleared so that each load starts with no base draft and no signature.
            _draft = null;
            _draftSignature = null;
            _keepStoredDraft = false;
            var key = DraftKey;
            if (!key.IsValid) return;

            try
            {
                var draft = await DesktopDrafts.Store.LoadAsync(key);
                var form = ActivityDraftForm.Fields(sections);
                var ctx = new DraftOpenContext(DateTime.UtcNow, afl.isActivityDataEntryEnabled, !CoreServices.Session.IsOffline, afl.LastModifiedTicks, form);
                // Decide weighs the stored draft against the fresh load: the current time, whether
                // data entry is on, whether the session is online, the activity's last change, and
                // the current fields.
                var action = ActivityDraftRules.Decide(draft, ctx);
                switch (action)
                {
                    case DraftOpenAction.None:
                        break;
                    case DraftOpenAction.Ask:
                        var answer = RestoreDraftWindow.Ask(this, DraftPreviewBuilder.Build(draft, ctx), draft.SavedUtc, afl.LastModifiedTicks);
                        // Yes puts the matching fields back and stores a draft rebased on the
                        // current load. No deletes the stored draft. No answer keeps the draft
                        // stored as it is, as the base for later edits.
                        if (answer == true)
                        {
                            ActivityDraftForm.Apply(sections, ActivityDraftRules.FieldsToRestore(draft, form));
                            ActivityDraftForm.RefreshMarks(sections, true);
                            _draft = ActivityDraftRules.RebaseAfterRestore(draft, form, afl.LastModifiedTicks, DateTime.UtcNow);
                            await DesktopDrafts.Store.SaveAsync(_draft);
                        }
                        else if (answer == false)
                        {
                            await DesktopDrafts.Store.DeleteAsync(key);
                        }
                        else
                        {
                            _draft = draft;
                            _keepStoredDraft = true;
                        }
                        break;
                    default:
                        // Every other action deletes the stored draft, and the action is traced
                        // with its key.
                        Trace.TraceInformation($"Activity drafts: {action} for {key}.");
                        await DesktopDrafts.Store.DeleteAsync(key);
                        // Edits that can't be put back are told of; an expired or already-saved draft goes quietly.
                        if (action == DraftOpenAction.DeleteCannotEdit || action == DraftOpenAction.DeleteNothingFits)
                            Display.Notify(ActivityDraftText.Caption, action == DraftOpenAction.DeleteCannotEdit ? ActivityDraftText.CannotEditNotice : ActivityDraftText.NothingFitsNotice, Display2.Category.Info);
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Activity drafts: the check failed - " + ex.Message);
            }

            // Drafts are kept only while data entry is enabled for the activity, even when the
            // check above failed.
            if (!_closed && afl.isActivityDataEntryEnabled)
                _draftTimer.Start();
        }

        /// <summary>Stores the unsaved edits as the draft, or drops the draft once nothing is unsaved.</summary>
        async Task SaveDraftAsync()
        {
            var s = sections;
            // The tick is skipped while a save is running, or when the sections or the activity
            // are missing.
            if (_savingDraft || s == null || Activity == null) return;
            _savingDraft = true;
            try
            {
                var form = ActivityDraftForm.Fields(s);
                ActivityDraftForm.RefreshMarks(s, true);
                // The previous draft is the base. A null result means nothing unsaved remains to
                // keep.
                var draft = ActivityDraftRules.BuildDraft(DraftKey, afl.ActivityRuleset?.id ?? 0, Activity.D, DateTime.UtcNow, afl.LastModifiedTicks, _draft, form);
                if (draft == null)
                {
                    // A draft the user left for later stays stored until they edit; otherwise the
                    // stored draft is deleted.
                    if (_draft != null && !_keepStoredDraft)
                    {
                        await DesktopDrafts.Store.DeleteAsync(DraftKey);
                        _draft = null;
                        _draftSignature = null;
                    }
                    return;
                }

                // Example: field 12 holding a and field 15 holding b give 12=a|15=b. When the text
                // is the same, the edits are the same and nothing is written.
                var signature = string.Join("|", draft.Fields.Select(f => f.AttId + "=" + f.DraftValue));
                if (signature == _draftSignature) return;
                await DesktopDrafts.Store.SaveAsync(draft);
                _draft = draft;
                _draftSignature = signature;
                // The newly written draft replaces the one kept for later, so the keep flag is
                // cleared.
                _keepStoredDraft = false;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Activity drafts: saving failed - " + ex.Message);
            }
            finally
            {
                _savingDraft = false;
            }
        }

        async Task DeleteDraftAsync()
        {
            // No more ticks run until a later draft check starts the timer again.
            _draftTimer.Stop();
            _draft = null;
            _draftSignature = null;
            _keepStoredDraft = false;
            try
            {
                await DesktopDrafts.Store.DeleteAsync(DraftKey);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Activity drafts: deleting failed - " + ex.Message);
            }
        }

        #endregion
    }
}
