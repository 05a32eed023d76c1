/*
 * Builds the collection of inbox cards for the dashboard, grouped either by activity state or by
 * activity alert. Init stores the subset and queries inboxes for at most five activities per
 * bucket. It then hands the results to the builder for the current Context, which adds one
 * Inbox2_VM per bucket with a positive total. A generation counter makes an older Init stop after
 * its awaits once a newer Init has started. visibleActivityStates is refilled by
 * ReInit_CAP_Has_Changed and passed into the query.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Telbevex.Desktop.Dashboard.Inboxes
    {
    public class Inboxes3_VM : Base_VM
        {
        /// <summary>
        /// Init sends alertIndex 1 for ByActivityAlert and 0 for ByActivityState.
        /// </summary>
        public enum Contexts { ByActivityState = 1, ByActivityAlert = 2 };

        /// <summary>
        /// Bumped by each Init. Example: Init A takes 1, and Init B takes 2 before A's query
        /// returns, so A sees 1 ≠ 2 and returns without touching inboxes.
        /// </summary>
        private int _initGeneration = 0;

        public Contexts Context { get; private set; }
        public ActivitySubsetDefinition_VM subset { get; private set; } = default;
        public ObservableCollection<Inbox2_VM> inboxes { get; set; } = new ObservableCollection<Inbox2_VM>();
        /// <summary>
        /// Public and shared: Inbox2_VM passes this same list when it fetches a full bucket.
        /// </summary>
        public List<int> visibleActivityStates = new List<int>();

        public Inboxes3_VM(Contexts context)
            {
            Context = context;
            }

        /// <summary>
        /// Flattens every grouped state's included states into visibleActivityStates and clears the
        /// cards. Cards reappear only on a later Init.
        /// </summary>
        public async Task ReInit_CAP_Has_Changed(Dispatcher dispatcher)
            {
            visibleActivityStates.Clear();
            var groupedActivityStates = App.CurrentScopeContainer.GroupedActivityStates;
            foreach (var s in groupedActivityStates) { visibleActivityStates.AddRange(s.included_states); }

            inboxes.Clear();

            switch (Context)
                {
                case Contexts.ByActivityState:
                    break;
                }
            }

        /// <summary>
        /// The fixed flag order sets the card order. For each flag, the first result whose index
        /// equals the flag value and whose total is positive becomes a card, and break stops the
        /// search for that flag.
        /// </summary>
        private async Task Init_ByActivityAlert(List<spGetInboxes_Inbox> inbox_results, int generation)
            {
            var alert_dims = new List<ActivityAlert.InfoFlag> { ActivityAlert.InfoFlag.Orphaned, ActivityAlert.InfoFlag.OutOfScope, ActivityAlert.InfoFlag.Modified, ActivityAlert.InfoFlag.NameChanged };
            foreach (var dim in alert_dims)
                foreach (var r in inbox_results)
                    if ((int)dim == r.ActivityStateForAppScopeIndex && r.TotalCount > 0)
                        {
                        var inbox_vm = new Inbox2_VM(this, dim);
                        inbox_vm.ItemCount = r.TotalCount;
                        inbox_vm.OverFlowDescription = StatusBreakdownRules.Count(r.TotalCount);
                        inbox_vm.OverFlowTooltip = RecentActivityRules.OpenInSpreadsheetTip(r.TotalCount);
                        inbox_vm.HasItems = r.TotalCount > 0;
                        inbox_vm.HasZeroItems = r.TotalCount == 0;
                        await inbox_vm.Init(r.Activities, (int)Context);
                        // Checked after every await, so a superseded run adds no more cards.
                        if (generation != _initGeneration) return;
                        inboxes.Add(inbox_vm);
                        break;
                        }
            }

        /// <summary>
        /// Card order follows the result order. Each result with a positive total is matched to the
        /// grouped state with the same index.
        /// </summary>
        private async Task Init_ByActivityState(List<spGetInboxes_Inbox> inbox_results, int generation)
            {
            foreach (var id in inbox_results)
                {
                var activityStates = App.CurrentScopeContainer.GroupedActivityStates;
                foreach (var e in activityStates)
                    if (e.index == id.ActivityStateForAppScopeIndex && id.TotalCount > 0)
                        {
                        // The card receives the group's included states as its visible states.
                        var inbox_vm = new Inbox2_VM(this, e.included_states, e);
                        inbox_vm.ItemCount = id.TotalCount;
                        inbox_vm.OverFlowDescription = StatusBreakdownRules.Count(id.TotalCount);
                        inbox_vm.OverFlowTooltip = RecentActivityRules.OpenInSpreadsheetTip(id.TotalCount);
                        inbox_vm.HasItems = id.TotalCount > 0;
                        inbox_vm.HasZeroItems = id.TotalCount == 0;
                        await inbox_vm.Init(id.Activities, (int)Context);
                        if (generation != _initGeneration) return;
                        inboxes.Add(inbox_vm);
                        break;
                        }
                }
            }

        public async Task Init(ActivitySubsetDefinition_VM subset)
            {
            int maxCount = 5;

            // Interlocked gives each call a distinct generation, which it captures for its later
            // stale checks.
            int generation = System.Threading.Interlocked.Increment(ref _initGeneration);

            inboxes.Clear();
            this.subset = subset;
            int alert_dims = 0;
            if (Context == Contexts.ByActivityAlert) alert_dims = 1;
            // maxCount caps the activities returned per bucket. TotalCount still carries the full
            // count, which becomes ItemCount.
            var inboxResults = await Tools.AE.GetInboxesAsync(App.CurrentScopeContainer.CurrentPivotTreeFilter.limitToTeamAE_id,
                  limitToTeam: App.Proj_or_TeamAE() is Team,
                  limitToUser: App.CurrentRole == TelbevexConstants.TelbevexRoles.TM,
                  visibleActivityStates: visibleActivityStates,
                  tempTableRef: subset.TempTableRef,
                  alertIndex: alert_dims,
                  maxCount: maxCount);
            if (generation != _initGeneration) return;

            // Cleared again just before building, so the list holds only this call's cards.
            inboxes.Clear();
            switch (Context)
                {
                case Contexts.ByActivityState:
                    await Init_ByActivityState(inboxResults.ToList(), generation);
                    break;
                case Contexts.ByActivityAlert:
                    await Init_ByActivityAlert(inboxResults.ToList(), generation);
                    break;
                }
            }
        }
    }
