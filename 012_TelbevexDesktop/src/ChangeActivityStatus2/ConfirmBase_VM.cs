/*
 * Drives the confirm step of an activity status change. The constructor records the change list
 * and menu action. Init must run next, to attach the calling context menu and load the email
 * control. Submit then saves the changes, choosing one of three paths from the calling menu and
 * the row count: a background job, 50-row batches for the spreadsheet, or one direct upload
 * through Go. Subclasses build the upload arguments, and the shared Changes list is swapped per
 * batch while the busy status and IsEnabled bracket the work.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.EmailDistribution;
using Telbevex.WpfInterop;
using System;
using System.Diagnostics;
using System.Linq;
using Telbevex.Desktop.ActivityDetails.ContextFunctions;

namespace Telbevex.Desktop.ChangeActivityStatus2 {
    public abstract class ConfirmBase_VM : Base_VM {
        /// <summary>
        /// Subclasses build every upload input from the user's comments, files and recipients; a
        /// non-empty TargetUserCategory sends the save down the user or category route in Go and in
        /// SubmitAsJob.
        /// </summary>
        protected abstract Task<UploadArguments> UploadArgumentsAsync( string comments, List<FileAddition> fileAdditions, List<string> emails );

        protected sealed record UploadArguments( string EmailSubject,
                                                 List<ChangeSet> Changes,
                                                 string SystemComments,
                                                 string UserComments,
                                                 List<FileAddition> FileAdditions,
                                                 ChangeSetPayload.enSpecialCircumstances Special,
                                                 int TargetParentAeId,
                                                 List<int> TargetUserAeIds,
                                                 string TargetUserCategory,
                                                 List<string> Emails );

        public string ActivityString { get; set; }
        public string StatusText { get; set; }
        public string EmailSubject { get; set; }

        public UserDrivenEvent.Category ChangeCategory { get; set; }
        public List<ChangeSet> Changes { get; set; }
        public DestinationStatus_Base MenuAction { get; set; }

        protected string SystemComments { get; set; } = "";
        protected ChangeSetPayload.enSpecialCircumstances SpecialCircumstances { get; set; }

        public EmailDistributionControl_VM vm_Email { get; private set; }

        string _warningText = "";
        public string WarningText {
            get { return _warningText; }
            protected set {
                // Null is stored as an empty string, so HasWarning stays false and never reads a
                // null length.
                _warningText = value ?? "";
                RaisePropertyChanged(nameof(WarningText));
                // HasWarning is derived from the text, so it is raised too so that bindings on it
                // refresh.
                RaisePropertyChanged(nameof(HasWarning));
            }
        }
        public bool HasWarning => _warningText.Length > 0;

        string _errorText = "";
        public string ErrorText {
            get { return _errorText; }
            private set {
                _errorText = value ?? "";
                RaisePropertyChanged(nameof(ErrorText));
                RaisePropertyChanged(nameof(HasError));
            }
        }
        public bool HasError => _errorText.Length > 0;

        /// <summary>
        /// Sets ErrorText for the dialog's own error display and also shows a notification.
        /// </summary>
        void NotifyNotApplied( string caption, string text ) {
            ErrorText = text;
            Display.Notify( caption, text, Display2.Category.Error );
        }

        public WpfInterop.BaseContextFunctions.BaseMenu Calling_ContextMenu { get; private set; }

        /// <summary>
        /// Busy is shown from construction until Init finishes, so the dialog is not usable before
        /// the email control is loaded.
        /// </summary>
        public ConfirmBase_VM( UserDrivenEvent.Category changeCategory, List<ChangeSet> changes, DestinationStatus_Base menuAction ) {
            Update_Busy_Status( true, "Loading..." );
            ChangeCategory = changeCategory;
            Changes = changes;
            MenuAction = menuAction;

            ActivityString = "1 activity";
            // Counts above one switch to the plural, for example 3 changes gives "3 activities".
            if( changes.Count > 1 ) {
                ActivityString = $"{changes.Count} activities";
            }
            vm_Email = new EmailDistributionControl_VM( Rel_Email_Parent_User.enAlertType.UpdatingActivities );
        }

        public async Task Init( WpfInterop.BaseContextFunctions.BaseMenu calling_ContextMenu ) {
            Calling_ContextMenu = calling_ContextMenu;
            await vm_Email.InitAsync();
            try {
                // A failure in the subclass hook is only traced, so the dialog still opens and the
                // busy status is cleared below.
                await OnInitAsync();
            } catch( Exception ex ) {
                Trace.TraceWarning( $"Confirm init: {ex.Message}" );
            }
            Update_Busy_Status( false, "" );
        }

        protected virtual Task OnInitAsync() => Task.CompletedTask;

        /// <summary>
        /// Builds the arguments once, then picks the upload route from them: the user or category
        /// call when TargetUserCategory is set, otherwise the call targeting TargetParentAeId.
        /// </summary>
        protected virtual async Task<TrafficRouterCallInfo> Go( string comments, List<FileAddition> fileAdditions, List<string> emails ) {
            UploadArguments args = await UploadArgumentsAsync( comments, fileAdditions, emails );
            if( !string.IsNullOrEmpty( args.TargetUserCategory ) ) {
                // Quick-assign branch: same UploadChangesetPayload, but user/category targeting.
                return await UploadChangesetPayload.GoWithUsersOrCategory( args.EmailSubject, args.Changes, args.SystemComments, args.UserComments, args.FileAdditions, args.Special, args.TargetUserAeIds, args.TargetUserCategory, args.Emails );
            }
            return await UploadChangesetPayload.Go( args.EmailSubject, args.Changes, args.SystemComments, args.UserComments, args.FileAdditions, args.Special, args.TargetParentAeId, args.TargetUserAeIds, args.Emails );
        }

        public async Task<bool> Submit( string comments, List<FileAddition> fileAdditions, List<string> emails ) {
            // Clears any error left over from an earlier failed attempt.
            ErrorText = "";

            //The Spreadsheet view can change more rows than one workflow item holds (50),
            //so when needed a background job owns the save instead. The detail-view menus
            //keep the straight path below.
            if( Calling_ContextMenu is Spreadsheet.SpreadsheetContextFunctions.Menu ssMenu
                && Changes != null && SpreadsheetSaveBatchRules.NeedsBatches( Changes.Count ) ) {
                // The sheet view can be null here, and it is passed on so the background job can
                // be tracked against that sheet.
                Spreadsheet_VM sheetVm = ssMenu.spreadsheet?.vm;
                bool? asJob = await SubmitAsJob( sheetVm, sheetVm?.JobScopeName,
                                                 ChangeSetJobRules.SubmittedText, comments, fileAdditions, emails );
                // A null result means the save targets users or a category, so the spreadsheet
                // falls back to the batched upload instead.
                if( asJob.HasValue ) return asJob.Value;
                return await SubmitInBatches( ssMenu, comments, fileAdditions, emails );
            }

            //Treeview and pivot right-clicked activities go the same way as a background job.
            //Other menus keep the straight path below.
            if( Calling_ContextMenu is DesktopTreeMVVM.PivotWPF.ContextFunctions.FolderActionCarrier pivotMenu
                && Changes != null && SpreadsheetSaveBatchRules.NeedsBatches( Changes.Count ) ) {
                // No sheet view exists for these menus, so none is tracked; a null result falls
                // through to the single direct upload below.
                bool? asJob = await SubmitAsJob( null, pivotMenu.JobScopeName,
                                                 PivotFolderActionRules.JobSubmittedText, comments, fileAdditions, emails );
                if( asJob.HasValue ) return asJob.Value;
            }

            Update_Busy_Status( true, "Uploading changes..." );
            IsEnabled = false;
            bool applied = false;
            try {
                TrafficRouterCallInfo callInfo = await Go(
                    comments: comments,
                    fileAdditions: fileAdditions,
                    emails: emails
                );
                // A null result and a result flagged with an exception both count as failure.
                if( callInfo == null || callInfo.exceptionEncountered ) {
                    string detail = SpreadsheetSaveBatchRules.ErrorDetail( callInfo?.msgs );
                    NotifyNotApplied( "Error", "Activity updates were NOT applied." + Environment.NewLine + detail );
                } else {
                    // The elapsed value is divided by 1000 and shown to one decimal, for example
                    // 2345 shows as 2.3 seconds.
                    double duration = ( double )( callInfo?.elapsed / 1000d );
                    string durationText = duration.ToString( "N1" );
                    applied = true;
                    Display.Notify( "Success", $"Activity updates submitted successfully.{Environment.NewLine}Operation took {durationText} seconds.{Environment.NewLine}Transaction id: {callInfo.result_int}", Display2.Category.Success );
                }
            } catch( Exception ex ) {
                NotifyNotApplied( "Error", "Activity updates were NOT applied." + Environment.NewLine + ex.Message );
            }

            //PLACE THIS TO BE UPDATED AFTER WE GET RESPONSE BACK FROM SUBMITTING CHANGES
            if( Calling_ContextMenu is Menu ) {
                Menu men = ( Menu )Calling_ContextMenu;
                men.adw.Refresh();
            } else if( Calling_ContextMenu is Spreadsheet.SpreadsheetContextFunctions.Menu ) {
                Spreadsheet.SpreadsheetContextFunctions.Menu men = ( Spreadsheet.SpreadsheetContextFunctions.Menu )Calling_ContextMenu;
                men.spreadsheet.Refresh( true );
            }
            //On success the confirm window closes, so only the failure path needs the spinner cleared here.
            if( !applied ) {
                Update_Busy_Status( false, "" );
                IsEnabled = true;
            }
            return applied;
        }

        /// <summary>
        /// Hands the save off as one background job, build inputs then submit only, then releases
        /// the confirm to the caller. True on an accepted job, false when the submit itself died,
        /// null when the save targets users or a category instead, so the caller runs the normal
        /// save.
        /// </summary>
        async Task<bool?> SubmitAsJob( Spreadsheet_VM sheetVm, string scopeName, Func<int, string> submittedText, string comments, List<FileAddition> fileAdditions, List<string> emails ) {
            // Input is blocked while the job is built and submitted; on the null and true paths it
            // is left blocked for the caller to handle.
            IsEnabled = false;
            Update_Busy_Status( true, "Starting the save..." );
            try {
                UploadArguments args = await UploadArgumentsAsync( comments, fileAdditions, emails );
                if( !string.IsNullOrEmpty( args.TargetUserCategory ) ) {
                    //The quick-assign shape stays the single save.
                    Update_Busy_Status( false, "" );
                    return null;
                }
                // When the subclass returns no change list, the dialog's own Changes are used.
                List<ChangeSet> all = args.Changes ?? Changes;
                string jobName = ChangeSetJobRules.JobName( all.Count, scopeName );
                int receipt = await ChangeSetJobs.SubmitAsync( args.SystemComments, all, args.EmailSubject, args.UserComments,
                                        args.FileAdditions, args.Special, args.TargetParentAeId, args.TargetUserAeIds, args.Emails, jobName );
                // Every row's id is passed to the tracker, including any repeated ids.
                List<int> ids = all.Select( c => c.Activity_id ).ToList();
                //Captured now: the window behind can move on before the job comes back,
                //and a name read after would land on the wrong row.
                Dictionary<int, string> names = new();
                // TryAdd keeps the first name seen for a repeated activity id and skips later ones
                // without an error.
                foreach( ChangeSet c in all ) names.TryAdd( c.Activity_id, c.temp_ai_loaded?.D );
                // The tracker is handed the job's receipt, name, row ids, the sheet view (which
                // may be null) and the captured names.
                App.ChangeSetJobs.Track( receipt, jobName, ids, sheetVm, names );
                Display.Notify( "Saving in the background", submittedText( all.Count ), Display2.Category.Info );
                return true;
            } catch( Exception ex ) {
                NotifyNotApplied( "Error", "Activity updates were NOT applied." + Environment.NewLine + ex.Message );
                Update_Busy_Status( false, "" );
                IsEnabled = true;
                return false;
            }
        }

        /// <summary>
        /// One workflow item holds at most 50 rows, so a spreadsheet save over that is split
        /// into 50-row calls. On a failure Changes is left holding the rows not saved, so the
        /// spreadsheet's rows stay in an accurate state.
        /// </summary>
        async Task<bool> SubmitInBatches( Spreadsheet.SpreadsheetContextFunctions.Menu ssMenu, string comments, List<FileAddition> fileAdditions, List<string> emails ) {
            IsEnabled = false;
            List<ChangeSet> all = Changes;
            int total = all.Count;
            // For example, if Split yields 50, 50 and 20 rows for 120 changes, there are three Go
            // calls.
            List<List<ChangeSet>> batches = SpreadsheetSaveBatchRules.Split( all, 50 );
            Spreadsheet_VM sheetVm = ssMenu.spreadsheet?.vm;
            int saved = 0;
            long elapsed = 0;
            int lastReceipt = 0;
            string failDetail = null;
            List<ChangeSet> notSaved = null;
            try {
                foreach( List<ChangeSet> batch in batches ) {
                    // The progress names the rows done once this batch ends, for example 50/120,
                    // then 100/120, then 120/120.
                    string progress = SpreadsheetSaveBatchRules.ProgressText( saved + batch.Count, total );
                    Update_Busy_Status( true, progress );
                    sheetVm?.Update_Busy_Status( true, progress );
                    // UploadArgumentsAsync takes no change list, so the current batch is handed
                    // over through Changes before each Go call.
                    Changes = batch;
                    TrafficRouterCallInfo callInfo;
                    try {
                        callInfo = await Go( comments: comments, fileAdditions: fileAdditions, emails: emails );
                    } catch( Exception ex ) {
                        failDetail = ex.Message;
                        // Everything from the failed batch onward is recorded as not saved; for
                        // example, a failure in the second of 50-row batches leaves rows 51 to
                        // 120.
                        notSaved = all.Skip( saved ).ToList();
                        break;
                    }
                    if( callInfo == null || callInfo.exceptionEncountered ) {
                        failDetail = SpreadsheetSaveBatchRules.ErrorDetail( callInfo?.msgs );
                        notSaved = all.Skip( saved ).ToList();
                        break;
                    }
                    saved += batch.Count;
                    elapsed += callInfo.elapsed;
                    lastReceipt = callInfo.result_int;
                }
            } finally {
                // Restores Changes to the unsaved rows after a failure, or to the full list after
                // success or an unexpected exception, and always clears the sheet's busy status.
                Changes = notSaved ?? all;
                sheetVm?.Update_Busy_Status( false, "" );
            }

            // Success means the loop finished without recording any unsaved rows.
            bool applied = notSaved == null;
            if( applied ) {
                // The elapsed values of all batches are summed, and the last batch's transaction
                // id is the one shown.
                string duration = ( ( double )elapsed / 1000d ).ToString( "N1" );
                Display.Notify( "Success",
                                $"Activity updates submitted successfully.{Environment.NewLine}{total} activities in {batches.Count} batches. Operation took {duration} seconds.{Environment.NewLine}Transaction id: {lastReceipt}",
                                Display2.Category.Success );
                ssMenu.spreadsheet.Refresh( true );
                return true;
            }

            //Rows that went through before the failure keep their highlight, the rest aren't saved
            if( saved > 0 ) EditorGridInterop.MarkRowsSaved( ssMenu.spreadsheet.ediGrid, all.Take( saved ).Select( c => c.Activity_id ) );
            // Each unsaved row is named by its loaded text, or by "Activity" and its id when that
            // text is blank.
            List<string> names = notSaved.Select( c => !string.IsNullOrWhiteSpace( c.temp_ai_loaded?.D ) ? c.temp_ai_loaded.D : $"Activity {c.Activity_id}" ).ToList();
            // The caption reports a partial save when at least one batch went through, and a plain
            // error otherwise.
            NotifyNotApplied( caption: saved > 0 ? "Some activities were not saved" : "Error",
                              text: SpreadsheetSaveBatchRules.PartialFailureMessage( saved, total, names, failDetail ) );
            Update_Busy_Status( false, "" );
            IsEnabled = true;
            return false;
        }
    }
}
