/*
 * View model for one inbox card on the dashboard. It is built in one of two modes: a state card
 * from a grouped activity state, or an alert card from alert flags. Inboxes3_VM creates each card,
 * sets its counts and overflow text, and calls Init with the first activities. The card keeps a
 * reference to that parent and reads its subset and query settings. It uses them to fetch the full
 * id list for its bucket, to rebuild every card, or to open its activities in a spreadsheet.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.ActivityListView;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using static Telbevex.Desktop.Dashboard.Inboxes.Inboxes3_VM;
using static Telbevex.Desktop.GeneralControls.ActivityListView.ActivityListItem_VM;

namespace Telbevex.Desktop.Dashboard.Inboxes
    {
    public class Inbox2_VM : ActivityListView_VM
        {
        private string _OverFlowDescription;
        public string _OverFlowTooltip;
        protected int _itemCount = default;
        protected bool _hasItems = default;
        protected bool _hasZeroItems = default;

        private string _parentWhere;
        private ActivityStateForAppScope _sc;
        private List<int> _visibleActivityStates;
        private string _tempTableRef;
        private Inboxes3_VM parentInboxes;

        public string Header { get; set; }
        public string SubHeader { get; set; }
        public ImageSource Icon { get; set; }
        public Brush StateBrush { get; private set; }

	  /// <summary>
	  /// True only for cards built with the alert-flags constructor.
	  /// </summary>
	  public bool IsAlertCard => alert != null;
	  public string CardAutomationId => IsAlertCard ? "AlertListCard" : "StatusListCard";

        /// <summary>
        /// Each of these setters raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string OverFlowDescription
            {
            get { return _OverFlowDescription; }
            set { _OverFlowDescription = value; RaisePropertyChanged("OverFlowDescription"); }
            }

        public string OverFlowTooltip
            {
            get { return _OverFlowTooltip; }
            set { _OverFlowTooltip = value; RaisePropertyChanged("OverFlowTooltip"); }
            }

        public int ItemCount
            {
            get
                {
                return _itemCount;
                }

            set
                {
                _itemCount = value;
                RaisePropertyChanged("ItemCount");
                }
           }

        public bool HasItems
            {
            get
                {
                return _hasItems;
                }

            set
                {
                _hasItems = value;
                RaisePropertyChanged("HasItems");
                }
            }

        public bool HasZeroItems
            {
            get
                {
                return _hasZeroItems;
                }

            set
                {
                _hasZeroItems = value;
                RaisePropertyChanged("HasZeroItems");
                }
            }

        public ActivityAlert alert { get; private set; } = default;
        private int MaxCount = 5;

        /// <summary>
        /// State card. The header is the short name, and the sub-header wraps the long description
        /// in parentheses, for example "(Long description)".
        /// </summary>
        public Inbox2_VM(Inboxes3_VM parentInboxes, List<int> visibleActivityStates, ActivityStateForAppScope sc)
            {
            this.parentInboxes = parentInboxes;
            _sc = sc;
            _visibleActivityStates = visibleActivityStates;
            activities = new ObservableCollection<ActivityListItem_VM>();
            Header = sc.short_name;
            SubHeader = "(" + sc.long_description + ")";
            StateBrush = sc.StateBrush();

            MaxCount = 5;
            }

        /// <summary>
        /// Alert card. Its visible states come from the current pivot-tree filter at construction
        /// time, not from the parent.
        /// </summary>
        public Inbox2_VM(Inboxes3_VM parentInboxes, ActivityAlert.InfoFlag alertFlags)
            {
            this.parentInboxes = parentInboxes;
            this._visibleActivityStates = App.CurrentScopeContainer.CurrentPivotTreeFilter.VisibleActivityStates;
            activities = new ObservableCollection<ActivityListItem_VM>();
            alert = new ActivityAlert(alertFlags);
            if (alert == null) return;
            Header = alert.Header;
            SubHeader = "(" + alert.SubHeader + ")";
            MaxCount = 8;
            }

        /// <summary>
        /// Returns an empty list when there is no parent subset, no temp table reference, or
        /// ItemCount is 0 or less.
        /// </summary>
        public async Task<List<int>> GetAllActivityIdsAsync()
            {
            var subset = parentInboxes?.subset;
            if (subset == null || string.IsNullOrEmpty(subset.TempTableRef) || ItemCount <= 0)
                return new List<int>();

            bool forAlert = alert != null && alert.Flags > 0;
            // The bucket is the alert flags value for an alert card with flags set, otherwise the
            // state index, or -1 when neither exists. Example: a state card with index 3 picks the
            // result whose ActivityStateForAppScopeIndex is 3.
            int bucket = forAlert ? (int)alert.Flags : (_sc != null ? _sc.index : -1);

            // Repeats the parent's query with the same visible states, and an alertIndex derived
            // from the parent's context, so the buckets line up. maxCount is ItemCount instead of
            // the parent's 5, so the whole bucket is requested.
            var inboxResults = await Tools.AE.GetInboxesAsync(
                teamAE_id: App.CurrentScopeContainer.CurrentPivotTreeFilter.limitToTeamAE_id,
                limitToTeam: App.Proj_or_TeamAE() is Team,
                limitToUser: App.CurrentRole == TelbevexConstants.TelbevexRoles.TM,
                visibleActivityStates: parentInboxes.visibleActivityStates,
                tempTableRef: subset.TempTableRef,
                alertIndex: parentInboxes.Context == Contexts.ByActivityAlert ? 1 : 0,
                maxCount: ItemCount);

            var result = inboxResults.FirstOrDefault(r => r.ActivityStateForAppScopeIndex == bucket);
            // No matching bucket gives an empty list. Distinct drops repeated ids.
            return result?.Activities.Select(a => a.id).Distinct().ToList() ?? new List<int>();
            }

        /// <summary>
        /// Reruns the parent's Init with its current subset, which rebuilds all cards, this one
        /// included. Errors become a notification.
        /// </summary>
        public async Task RefreshListsAsync()
            {
            try
                {
                var subset = parentInboxes?.subset;
                if (subset != null)
                    await parentInboxes.Init(subset);
                }
            catch (Exception ex)
                {
                Display.Notify("Could not refresh the lists", ex.Message, Display2.Category.Error);
                }
            }

        /// <summary>
        /// Passes a partial clone of the parent subset. An alert card with flags set sends its
        /// alert, and any other card sends its visible states.
        /// </summary>
        public async Task OpenSpreadsheet(SavedReport savedReport = null)
            {
            if (alert != null && alert.Flags > 0)
                await AppWorkflows.OpenSpreadsheet.Go_FromInbox(parentInboxes.subset.ClonePartial(), alert, savedReport);
            else
                await AppWorkflows.OpenSpreadsheet.Go_FromInbox(parentInboxes.subset.ClonePartial(), _visibleActivityStates, savedReport);
            }
        }
    }
