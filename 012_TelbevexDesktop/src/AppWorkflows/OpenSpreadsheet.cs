using Telbevex.Base.Business;
using static Telbevex.Base.Extensions;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Support;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Entry points that turn a list of activities, a saved scope, a search, inbox card or other
    /// screen context into a subset definition and open it as a spreadsheet tab.
    /// </summary>
    public static class OpenSpreadsheet
    {
        /// <summary>
        /// Every other entry point ends here, so ruleset info is switched on for all of them. The
        /// tab switch runs before the spreadsheet is added.
        /// </summary>
        public static async Task<SpreadsheetControl> Go(ActivitySubsetDefinition_VM subset, bool SwitchMainTab = true)
        {
            // Opt in to ruleset info. A null filter or a value that is already set
            // is left as it is.
            if (subset.filter != null && subset.filter.includeRulesetInfo != 1)
                subset.filter.includeRulesetInfo = 1;

            //switch to spreadsheets
            App.CurrentScopeContainer.gcw.SwitchContext_Spreadsheet(SwitchMainTab);

            return await App.CurrentScopeContainer.gcw.spreadsheet2.AddSpreadsheet(subset);
        }

        /// <summary>
        /// No error handling here, so a failure in init or open reaches the caller.
        /// </summary>
        public static async Task Go_FromSelectedActivities(List<int> ai_ids)
        {
            //build the scope
            SavedScope ss = new SavedScope();
            SavedScopeChanges.Populate_ActivityIds(ss, ai_ids);

            //build subset
            var subset = new ActivitySubsetDefinition_VM(ss);
            // The subset must be initialised before Go, which reads its filter; no saved report is
            // applied.
            await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, null);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        /// <summary>
        /// Returns null when building or opening fails; the error is shown to the user instead of
        /// thrown.
        /// </summary>
        public static async Task<SpreadsheetControl?> Go_FromSavedScope(SavedScope savedScope, SavedReport? sso = null, bool SwitchMainTab = true)
        {
            //switch mouse to busy..
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

            // Stays null if an exception is thrown before the spreadsheet is added.
            SpreadsheetControl? sc = null;
            try
            {
                //build subset
                var subset = new ActivitySubsetDefinition_VM(savedScope);
                await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, sso);

                //now open the spreadsheet
                sc = await OpenSpreadsheet.Go(subset, SwitchMainTab);

            }
            catch (Exception e)
            {
                Display.Notify("Could not open the spreadsheet", e.Message, Display2.Category.Error);
            }
            finally
            {
                //back to arrow...
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
            }

            // The wait cursor has already been reset in the finally block, on success or failure.
            return sc;
        }


        public static async Task Go_FromCurrentApp()
        {
            //build subset (default filter)
            //switch mouse to busy..
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

            try
            {
                //build subset
                var subset = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(Application.Current.MainWindow.Dispatcher, true);

                //now open the spreadsheet
                await OpenSpreadsheet.Go(subset);
            }
            catch (Exception e)
            {
                Display.Notify("Could not open the spreadsheet", e.Message, Display2.Category.Error);
            }
            finally
            {
                //back to arrow...
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
            }
        }

        /// <summary>
        /// The custom filter is applied on top of the default filter built from the current app.
        /// </summary>
        public static async Task Go_FromFlaggedAndOverdue(PivotTreeFilter customFilter)
        {
            //build subset (default filter)
            var subset = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(Application.Current.MainWindow.Dispatcher, true);
            subset.ApplyCustomFilter(customFilter);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        /// <summary>
        /// Only the User role is pinned. When there is no current user AE the limit becomes 0.
        /// </summary>
        private static void KeepInboxCardBucket(PivotTreeFilter filter)
        {
            // A regular user's inbox cards are
            // caused-by-me buckets, but the right-click "Open in Spreadsheet"
            // action would rebuild the subset from the current app (which
            // defaults to the user's full team scope) and discard the bucket.
            // Pin the result to the current user so the open stays scoped to
            // the same activities the inbox card was showing.
            if (App.CurrentRole == Telbevex.Base.TelbevexConstants.TelbevexRoles.TM)
                filter.limitToUserAE_id = App.CurrentScopeContainer.CurrentUserAE?.id ?? 0;
        }

        /// <summary>
        /// The filter is cloned so the flag category and user limit do not change the filter still
        /// held by the inbox card. The saved report is accepted but never applied in this overload.
        /// </summary>
        public static async Task Go_FromInbox(ActivitySubsetDefinition_VM subset, ActivityAlert alert, SavedReport? savedReport = null)
        {
            var filter = subset.filter.Clone();
            filter.Category = PivotTreeFilter.Categories.HasAlerts;
            // The alert flags are sent as their integer value in text form, for example flags with
            // value 4 become "4".
            filter.param1 = ((int)alert.Flags).ToString();
            KeepInboxCardBucket(filter);
            subset.ApplyCustomFilter(filter);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        /// <summary>
        /// Same cloning as the flags overload, but the filter narrows by activity state instead.
        /// </summary>
        public static async Task Go_FromInbox(ActivitySubsetDefinition_VM subset, List<int> visibleActivityStates, SavedReport? savedReport = null)
        {
            var filter = subset.filter.Clone();
            filter.VisibleActivityStates = visibleActivityStates;
            KeepInboxCardBucket(filter);
            subset.ApplyCustomFilter(filter);

            // InitAsync runs after the custom filter has been applied, so the saved report
            // settings are loaded onto the already filtered subset.
            if (savedReport != null)
            {
                //apply settings
                await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, savedReport);
            }

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        public static async Task Go_FromOverduePivotGrouping(ActivitySubsetDefinition_VM subset)
        {
            //now open the spreadsheet. Subset is alread specified including custom filtering
            await OpenSpreadsheet.Go(subset);
        }


        /// <summary>
        /// The custom filter replaces whatever custom filter the passed subset held before the
        /// open.
        /// </summary>
        public static async Task Go_FromOperationsContext(ActivitySubsetDefinition_VM subset, PivotTreeFilter customFilter)
        {
            //now open the spreadsheet. Subset is already specified including custom filtering
            subset.ApplyCustomFilter(customFilter);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        public static async Task Go_FromSearchResults(string searchString, List<int> VisibleActivityStates, SavedReport? savedReport = null)
        {

            //build the scope
            SavedScope ss = new SavedScope();
            SavedScopeChanges.Populate_SearchQuery(ss, searchString, VisibleActivityStates);

            //build subset
            var subset = new ActivitySubsetDefinition_VM(ss);
            await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, savedReport);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

        public static async Task Go_FromTimeCalendar(PivotTreeFilter customFilter)
        {
            //build subset (default filter)
            var subset = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(Application.Current.MainWindow.Dispatcher, true);
            subset.ApplyCustomFilter(customFilter);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }


        /// <summary>
        /// Shortcut for a single event id.
        /// </summary>
        public static async Task Go_FromUserDrivenEvent(int ude_id)
        {
            await Go_FromUserDrivenEvents(new List<int> { ude_id });
        }

        public static async Task Go_FromUserDrivenEvents(List<int> ude_ids, SavedReport? savedReport = null)
        {
            //build the scope
            SavedScope ss = new SavedScope();
            SavedScopeChanges.Populate_UserDrivenEvents(ss, ude_ids);

            //build subset
            var subset = new ActivitySubsetDefinition_VM(ss);
            await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, savedReport);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);

        }


        /// <summary>
        /// Shortcut for a single object id.
        /// </summary>
        public static async Task Go_FromWorkHistory(int xo_id, SavedReport? savedReport = null)
        {
            await Go_FromWorkHistory(new List<int> { xo_id }, savedReport);
        }

        public static async Task Go_FromWorkHistory(List<int> xo_ids, SavedReport? savedReport = null)
        {
            // A null or empty list returns without opening a spreadsheet or showing a message.
            if (xo_ids == null || xo_ids.Count == 0)
                return;

            //build the scope
            SavedScope ss = new SavedScope();
            SavedScopeChanges.Populate_WorkHistory(ss, xo_ids);

            //build subset
            var subset = new ActivitySubsetDefinition_VM(ss);
            await subset.InitAsync(Application.Current.MainWindow.Dispatcher, false, savedReport);

            //now open the spreadsheet
            await OpenSpreadsheet.Go(subset);
        }

    }
}
