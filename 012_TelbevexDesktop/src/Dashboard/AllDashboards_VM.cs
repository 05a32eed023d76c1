using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Dashboard.Feed;
using Telbevex.Desktop.Dashboard.Inboxes;
using Telbevex.Desktop.Dashboard.Insights.AlertsDashboard;
using Telbevex.Desktop.Dashboard.NetworkMap;
using Telbevex.Desktop.Dashboard.Operations;
using Telbevex.Desktop.Dashboard.StatusOverview;
using Telbevex.Desktop.Dashboard.TeamsBreakdown;
using Telbevex.Desktop.DesktopTreeMVVM;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.DesktopTreeMVVM.WBS;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.UI.Core.Dashboard;
using Telbevex.UI.Core.Dashboard.Feed;
using Telbevex.UI.Core.Features;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.Desktop.Dashboard
{
    public class AllDashboards_VM: Base_VM
    {
        public enum WhatToRefresh : int
        {
            JustDashboard = 1,
            CurrentPivotRoot_and_Dashboard = 2,
            PivotCombo_and_PivotTree_and_Dashboard = 3,
            InPlace = 4
        }

        public const int LastDashIndex = 7;
        public const int DefaultDashIndex = 0;

        public enum enDashTypes
        {
            None = -1,
            Overview_of_ActivityStatus,
            RetiredBreakdown, // was pivottree breakdown (RIP)
            TeamsSummary,
            Alerts,
            Operations,
            EarnedValue = 7,
        }

        protected bool _initialised = false;  

        public string? rootTempTable { get; set; }
        public List<ActivityStateForAppScope>? scoped_StateCounts { get; protected set; }

        public string? scopedTempTable { get; set; }
        public bool isRoot { get; set; }

        ActivitySubsetDefinition_VM? _subset;
        public SavedScope_VM? vm_Context => _subset?.vm_Context;

        // Subset
        public ActivitySubsetDefinition_VM? get_Subset() => _subset;
        public async Task set_Subset(ActivitySubsetDefinition_VM? subset)
        {
            // Drops the previous subset's temp table before replacing it, so each new scope does
            // not leave a table behind. An empty or null ref means nothing was built, so nothing
            // is dropped. The cached root table is kept while rootTempTable still names it.
            if((_subset != null) && (_subset.TempTableRef != null) && (_subset.TempTableRef.Length > 0)
               && (_subset.TempTableRef != rootTempTable))
                await Tools.AE.DropTempTableAsync(_subset.TempTableRef);

            this._subset = subset;
            // vm_Context is read through the new subset, so a null subset fails here. Callers
            // always pass a freshly built subset.
            this.vm_Context.Init_FromDashboards(this);
            RaisePropertyChanged(nameof(vm_Context));
            RaisePropertyChanged(nameof(DebugTempTableRef));
        }

        /// <summary>
        /// Diagnostic temp-table handles (the AENew pipeline's dev log is the
        /// diagnostic answer to "which table did the dashboard build?"). Shows
        /// the most recently built dashboard subset table.
        /// </summary>
        public string DebugTempTableRef => _subset?.TempTableRef ?? "";

        /// <summary>
        /// The dev-mode feature gate — drives the temp-table readout's
        /// visibility on the dashboard and its tab (the pane is also hidden
        /// unless devAccess, via XAML DataTriggers).
        /// </summary>
        public bool IsDebugMode => FeatureGate.IsEnabled(AppFeature.TempTableDiagnostics);

        // VM properties
        private bool _hasItems;
        public bool HasItems
        {
            get => _hasItems;
            set
            {
                _hasItems = value;
                RaisePropertyChanged(nameof(HasItems));
            }
        }

        public List<Tuple<string, string>> pie_value_color_table { get; set; } = [];

        int _selectedDashIndex;
        public int SelectedDashIndex
        {
            get => _selectedDashIndex;
            set
            {
                // Index 1 is the retired breakdown view, so it falls back to the default along
                // with anything above LastDashIndex or below -1. -1 stays allowed and means no
                // view selected.
                if(value > LastDashIndex || value < -1 || value == 1)
                    value = DefaultDashIndex;

                // Silverlight called this one twice - no idea why, but ignore it if the same.
                if(_selectedDashIndex == value)
                    return;

                _selectedDashIndex = value;
                RaisePropertyChanged(nameof(SelectedDashIndex));

                // The view loads only once RefreshDashboard has finished. Until then an index
                // change is just stored, and RefreshDashboard loads it at the end. The returned
                // task is not awaited, so errors from it only reach LoadSelectedDash's own catch.
                if(_initialised)
                    LoadSelectedDash(Application.Current.Dispatcher);
            }
        }

        bool _IsOverview_of_ActivityStatusVisible;
        public bool IsOverview_of_ActivityStatusVisible
        {
            get { return _IsOverview_of_ActivityStatusVisible; }
            set
            {
                if(value)
                    HideAllDashboards();
                _IsOverview_of_ActivityStatusVisible = value;
                RaisePropertyChanged(nameof(IsOverview_of_ActivityStatusVisible));
            }
        }

        bool _IsAlertsVisible;
        public bool IsAlertsVisible
        {
            get { return _IsAlertsVisible; }
            set
            {
                if(value)
                    HideAllDashboards();
                _IsAlertsVisible = value;
                RaisePropertyChanged(nameof(IsAlertsVisible));
            }
        }

        bool _IsTeamsBreakdownVisible;
        public bool IsTeamsBreakdownVisible
        {
            get { return _IsTeamsBreakdownVisible; }
            set
            {
                if(value)
                    HideAllDashboards();
                _IsTeamsBreakdownVisible = value;
                RaisePropertyChanged(nameof(IsTeamsBreakdownVisible));
            }
        }

        bool _IsProgressOverTimeVisible;
        public bool IsProgressOverTimeVisible
        {
            get { return _IsProgressOverTimeVisible; }
            set
            {
                if(value)
                    HideAllDashboards();
                _IsProgressOverTimeVisible = value;
                RaisePropertyChanged(nameof(IsProgressOverTimeVisible));
            }
        }

        bool _IsOperationsVisible;
        public bool IsOperationsVisible
        {
            get { return _IsOperationsVisible; }
            set
            {
                if(value)
                    HideAllDashboards();
                _IsOperationsVisible = value;
                RaisePropertyChanged(nameof(IsOperationsVisible));
            }
        }

        // Dashboards
        public PivotTreeDashboard_VM pivottrees_vm { get; set; }
        public Inboxes3_VM inboxes_vm { get; set; }
        public DashboardFeed_VM feed_vm { get; set; }

        public TeamsBreakdown_VM teams_breakdown_vm { get; set; }
        public StatusOverview_VM status_vm { get; }
        public AlertsDashboard_VM alerts_vm { get; set; }
        public OperationsDashboard_VM? operations_vm { get; set; }
        public WBS_VM? wbs_vm { get; set; }
        public NetworkMap_VM? networkmap_vm { get; set; }
        public EvmsDashboardViewModel? evms_vm { get; set; }

        public AllDashboards_VM()
        {
            ProgressHeader = "Loading Dashboard...";

            pivottrees_vm = new(this);
            teams_breakdown_vm = new(this);
            inboxes_vm = new(Inboxes3_VM.Contexts.ByActivityState);

            // No pivot, no pie: the Overview's breakdown cards now carry the
            // live group counts. "Breakdown" chip arrives with the pivot
            // environment, "Burndown" on real history.
            status_vm = new StatusOverview_VM
            {
                OpenFolder = OpenFolderFromStatusCardAsync
            };

            // operations_vm stays null when the feature is off, so the Operations load and the
            // other optional views check for null.
            if(FeatureGate.IsEnabled(AppFeature.Operations))
                operations_vm = new OperationsDashboard_VM();

            alerts_vm = new();
            feed_vm = new DashboardFeed_VM(
                new UdeDashboardFeed(Tools.AE, LookupActivityStateName));

            var currentRole = App.CurrentRole;
            // WBS, network map and earned-value views exist only for the Projects and Contractor
            // roles. For other roles they stay null.
            if((currentRole == TelbevexConstants.TelbevexRoles.PC) || (currentRole == TelbevexConstants.TelbevexRoles.PCA) || (currentRole == TelbevexConstants.TelbevexRoles.TL) || (currentRole == TelbevexConstants.TelbevexRoles.TLA))
            {
                var projOrTeam = App.Proj_or_TeamAE();

                if((projOrTeam != null) && FeatureGate.IsEnabled(AppFeature.WbsScheduling))
                {
                    wbs_vm = new WBS_VM(projOrTeam);
                    // Scheduling: the WBS plugin reads the authoritative
                    // scoped-subset table from the live dashboard (kept
                    // current by RefreshDashboard each scope change). Falls
                    // back to the whole-project table, read at call time —
                    // BuildTheTempTable now re-tags a project-scope build as
                    // the whole project, so the fallback main-window tag is
                    // only consulted when no subset table is live.
                    wbs_vm.ScopeTable = () =>
                    {
                        var scoped = _subset?.TempTableRef;
                        // Only tables with the "AE_P_" prefix count as the scoped subset. Anything
                        // else returns null so the WBS plugin falls back to the whole-project
                        // table.
                        return !string.IsNullOrEmpty(scoped)
                               && scoped.StartsWith("AE_P_", StringComparison.Ordinal)
                            ? scoped
                            : null;
                    };
                    // In-app jump to the Dependency Checker tab (was a browser nav).
                    if(FeatureGate.IsEnabled(AppFeature.DependencyMaps))
                        wbs_vm.OpenDependencyMapsRequested = () => SelectedDashIndex = 6;
                }

                if(FeatureGate.IsEnabled(AppFeature.DependencyMaps))
                    networkmap_vm = new();

                if(FeatureGate.IsEnabled(AppFeature.EarnedValue))
                    evms_vm = new EvmsDashboardViewModel(Tools.AE);
            }

            Update_Busy_Status(true, "Loading dashboard, please wait...");
        }

        // id -> short name of the concrete activity state, resolved against the
        // current app scope's state groups — lets a dashboard link resolve
        // state:<id> overrides / state:<id>,... compounds into OnePal-loadable IDLs.
        private static string? LookupActivityStateName(int stateId)
        {
            var states = App.CurrentScopeContainer?.GroupedActivityStates;
            if(states == null)
                return null;

            foreach(var s in states)
            {
                var included = s?.included_states;
                if(included != null && included.Contains(stateId))
                    return s!.short_name;
            }

            return null;
        }

        // RGB colour for a pivot value: team colours for team nodes, otherwise a
        // colour remembered in the table or derived from a hash of the value.
        public byte[] GetHexColorForValue(PivotNode_VM pn)
        {
            string value = pn.RawAttribValue;
            string hex;

            // For attribute 607 nodes, "Project Control" is always DodgerBlue. Other teams use
            // their own colour when they have one. A team with no colour falls through to the
            // table or hash colour.
            if((pn.Obj != null) && (pn.Obj.A == Telbevex.Base.Objects.ObjTypes.Team))
            {
                if(pn.Obj.D == "Project Control")
                {
                    var blue = System.Windows.Media.Colors.DodgerBlue;
                    return new byte[] { blue.R, blue.G, blue.B };
                }

                // This assumes CurrentScopeContainer is set whenever a 607 node is coloured. It
                // matches the first team with the same D value.
                var team = App.CurrentScopeContainer.allTeamAEs.FirstOrDefault(t => t.D == pn.Obj.D);
                if(team != null)
                {
                    var rgb = team.GetTeamColorRGB();
                    if(rgb != null)
                        return rgb;
                }
            }

            var entry = pie_value_color_table.FirstOrDefault(x => x.Item1 == value);
            if(entry != null)
            {
                hex = entry.Item2;
            }
            else
            {
                // FNV-1a hash of the value seeds the colour, so it stays the same between runs.
                int seed = unchecked((int)2166136261);
                // A null value hashes as the empty string, so every null value gets the same
                // colour.
                foreach(char ch in value ?? string.Empty)
                    seed = unchecked((seed ^ ch) * 16777619);

                var rnd = new Random(seed);
                // Random.Next's upper bound is exclusive, so the result is 0..0xFFFFFE. For
                // example, 0x1A2B gives "1A2B", which the loop below pads to "001A2B" so all three
                // byte slices exist.
                hex = string.Format("{0:X}", rnd.Next(0, 0xFFFFFF));
                while(hex.Length < 6)
                    hex = "0" + hex;

                // The colour is remembered so later lookups for this value skip the hash. Entries
                // are only added, so the table grows with each distinct value seen.
                pie_value_color_table.Add(new Tuple<string, string>(value, hex));
            }

            return new byte[]
            {
                byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber)
            };
        }

        public async Task Init(Dispatcher dispatcher)
        {
            Update_Busy_Status(true, "Resetting dashboard, please wait...");

            await inboxes_vm.ReInit_CAP_Has_Changed(dispatcher);
            await alerts_vm.inboxes_vm.ReInit_CAP_Has_Changed(dispatcher);

            // Drop the cascade history too — stale entries are previous-context
            // scopes (e.g. main-window teams vs the dashboard app teams).
            pivottrees_vm.ClearScopeHistory();

            Update_Busy_Status(true, "Loading pivot trees, please wait...");
            await pivottrees_vm.ResetAndRefreshPivotTreeCombo();

            Update_Busy_Status(false);
        }

        protected void HideAllDashboards()
        {
            // The visibility setters run this only when set to true, so setting these to false
            // here does not recurse. Operations is cleared through its field to match that.
            IsAlertsVisible = false;
            IsProgressOverTimeVisible = false;
            IsOverview_of_ActivityStatusVisible = false;
            _IsOperationsVisible = false;
            RaisePropertyChanged(nameof(IsOperationsVisible));
            IsTeamsBreakdownVisible = false;
        }

        protected async Task LoadSelectedDash(Dispatcher dispatcher)
        {
            try
            {
                // -1 (None) skips loading entirely.
                if(SelectedDashIndex >= 0)
                {
                    var dash = (enDashTypes)SelectedDashIndex;
                    await LoadSelectedDashAsync(dispatcher, dash);
                    // Visibility is switched only after the data load finishes, so a view is never
                    // shown half-filled. EarnedValue sets no flag here.
                    switch(dash)
                    {
                        case enDashTypes.Alerts:
                            IsAlertsVisible = true;
                            break;
                        case enDashTypes.TeamsSummary:
                            IsTeamsBreakdownVisible = true;
                            break;
                        case enDashTypes.Overview_of_ActivityStatus:
                            IsOverview_of_ActivityStatusVisible = true;
                            break;
                        case enDashTypes.Operations:
                            IsOperationsVisible = true;
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }

        private async Task LoadSelectedDashAsync(Dispatcher dispatcher, enDashTypes dash)
        {
            // With no items the subset may be absent, so the null-forgiving get_Subset below
            // relies on this guard.
            if(!HasItems)
                return;

            try
            {
                var subset = get_Subset()!;
                Update_Busy_Status(true, "Loading dashboard...");
                switch(dash)
                {
                    case enDashTypes.Overview_of_ActivityStatus:
                        // The side-stripe cards' folders: the selection's
                        // immediate children under pivot selections (macro
                        // level, or the one deeper level when tables keep
                        // folder + package levels); whole-project cards when
                        // a pivot ROOT is the scope.
                        var cardFolders = BreakdownFolders(subset.scopedNodes);
                        var levelName = await LevelNameOfAsync(cardFolders);
                        dispatcher.Invoke(() =>
                        {
                            status_vm.Load(scoped_StateCounts!,
                                           App.CurrentScopeContainer.GroupedActivityStates,
                                           cardFolders,
                                           levelName);
                        });
                        try
                        {
                            // feed_vm is refreshed even if the inbox init throws. That exception
                            // still reaches the outer catch.
                            await inboxes_vm.Init(subset);
                        }
                        finally
                        {
                            // Fed by UDE reads + state map; independent of the insight loads
                            feed_vm.Refresh(this);
                        }
                        break;
                    case enDashTypes.Alerts:
                        await alerts_vm.Refresh_OnUIThread(this);
                        break;
                    case enDashTypes.Operations:
                        // Period-capped UDE reads; independent of the temp table's lifetime.
                        if(operations_vm != null)
                            await operations_vm.Refresh(this);
                        break;
                    case enDashTypes.TeamsSummary:
                        SavedScope scope = new();
                        SavedScopeChanges.Populate_PivotTree_FromCurrentApp(scope);
                        await teams_breakdown_vm.Refresh(scope);
                        break;
                    case enDashTypes.EarnedValue:
                        if(evms_vm != null)
                            await evms_vm.LoadAsync(subset.TempTableRef, maxDrillRows: 500);
                        break;
                }
            }
            catch(Exception ex)
            {
                Display.Notify("Error refreshing insights window.", ex.Message, Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false);
            }
        }

        /// <summary>
        /// Immediate children of the scoped selection's common parent when the
        /// scope is pivot nodes. Every selected node reports parent+1, so the
        /// scope is "children of the common parent"; one level below that is
        /// the dashboard view. When a selected node IS a common parent — the
        /// pivot ROOT, or any selection whose parent is the ROOT — its own
        /// children are the found wanted children.
        /// </summary>
        private List<PivotNode_VM> BreakdownFolders(List<PivotNode_VM> scopedNodes)
        {
            var pivot = pivottrees_vm.core;
            if(pivot == null)
                return new List<PivotNode_VM>();

            if(new PivotSelection(pivot, scopedNodes).selectionType != PivotSelection.SelectionType.NullOrRootNode)
            {
                // For a pivot selection, all scoped nodes share one parent, so the first node's
                // parent serves for all of them. Its children are ordered by tree position.
                var commonParent = scopedNodes[0].ParentNode as PivotNode_VM;
                var cand = commonParent?.Children?.OfType<PivotNode_VM>();
                return PivotDashboardOrder.ByTreePosition(scopedNodes, cand, n => n.Description);
            }

            // Pivot ROOT scope: the root's own children are the whole-project cards.
            var node = scopedNodes is { Count: > 0 } ? scopedNodes[0] : pivot.TreeRoot_DataNode as PivotNode_VM;
            if(node?.Children == null || node.Children.Count == 0 || node.isFinalLevel)
                return new List<PivotNode_VM>();

            // Nested row of folders: the CAP notice is a synthetic leaf — a
            // last inbox card (0/0 bar, no route) reads as broken, and no real
            // UDE folder ever sits at level 0, so an artifact folder entry can
            // never change this row. Exclusion, not an artifact whitelist.
            return node.Children.OfType<PivotNode_VM>()
                .Where(c => !(c is PivotNodeWPF_VM { IsCapNotice: true })).ToList();
        }

        private async Task<string?> LevelNameOfAsync(List<PivotNode_VM> folders)
        {
            // Level 0, or an empty folder list, maps to no name. Level n reads names[n-1]. For
            // example, level 2 reads names[1], and a level past the end gives null.
            int level = folders.FirstOrDefault()?.Level ?? 0;
            var names = await PivotLevelNames.GetAsync(pivottrees_vm.core?.pt, false); // cached blob read
            return level >= 1 && level <= names.Count && !string.IsNullOrEmpty(names[level - 1].ShortName)
                ? names[level - 1].ShortName
                : null;
        }

        /// <summary>
        /// Status-card folder entry: select this card's actual pivot node first.
        /// path[k] = ancestor labels 0..k (k = 1..trail-1), matching this
        /// card's siblings, not its own subtree. Selection and re-scope are inline
        /// intent here because Overview scope would first regenerate the scoped statuses/cards.
        /// </summary>
        private async Task OpenFolderFromStatusCardAsync(PivotNode_VM node)
        {
            var core = this.pivottrees_vm.core;
            var root = core?.TreeRoot_DataNode as PivotNode_VM;
            if(root == null || node == null)
                return;

            var dispatcher = Application.Current.Dispatcher;
            var trail = new List<string>();
            // Walks up to, but not including, the level-0 root, then inserts each label at the
            // front. For a level-3 node the trail is [L1, L2, L3], and the exposures below are
            // [L1] and [L1, L2].
            for(var cur = node; cur != null && cur.Level > 0; cur = cur.ParentNode as PivotNode_VM)
                trail.Insert(0, cur.RawAttribValue);
            // A level-0 node (the root) has no trail and opens nothing.
            if(trail.Count == 0)
                return;

            // The ancestors are expanded before the path lookup, because FindByPath can only reach
            // loaded children.
            var exposures = Enumerable.Range(1, trail.Count - 1)
                                      .Select(k => trail.Take(k).ToArray()).ToList();
            await core.ReExpand(dispatcher, exposures);

            // Match by this click's own path: same-labeled siblings (eg
            // two WBS versions) would otherwise resolve to whichever the
            // label alone hits.
            var realNode = PivotTreeHelpers.FindByPath(root, trail.ToArray()) ?? node;

            // Clears the selection first so that the new scope is exactly this one card's node.
            core.ClearSelectedNodes(dispatcher);
            realNode.IsSelected = true;
            // AddSelectedNode and the change event are raised only when setting IsSelected did not
            // already register the node, so the event fires once.
            if(!core.SelectedNodes.Contains(realNode))
            {
                core.AddSelectedNode(realNode);
                core.RaiseSelectionChanged();
            }

            await SavedScopeChanges.ScopeToPivotTreeNodes(core, new List<PivotNode_VM> { realNode });
        }

        public async Task RefreshDashboard(Dispatcher dispatcher)
        {
            // Blocks index-change reloads while the subset and counts are being rebuilt. It is set
            // back to true only on the success path with items. After an error or an empty result,
            // later index changes do not load anything until the next refresh.
            _initialised = false;
            try
            {
                Update_Busy_Status(true, "Refreshing dashboard");
                if(isRoot)
                    await RefreshDashboard_ForRoot(dispatcher);
                else
                    await RefreshDashboard_ForCurrentAppContext(true, dispatcher);

                // HasItems is true only if some state count is above zero. A null or all-zero
                // count list leaves the dashboard empty.
                HasItems = false;
                if(scoped_StateCounts != null)
                {
                    foreach(var x in scoped_StateCounts)
                    {
                        if(x.itemCount > 0)
                        {
                            HasItems = true;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Display.Notify("Error refreshing insights window.", ex.Message, Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false);
            }

            // Refresh the cross-module scope receivers — PivotTree breakdown
            // and the WBS plugin (both scope paths above end here).
            pivottrees_vm?.RecordScope(); // Cascade history for Back/Forward.
            wbs_vm?.NotifyScopeChanged(vm_Context?.LineText);

            if(!HasItems)
                return;

            var subset = get_Subset()!;

            // A refresh always ends with some view selected, never None.
            if (SelectedDashIndex < 0)
                SelectedDashIndex = DefaultDashIndex;
            await LoadSelectedDash(dispatcher);
            _initialised = true;
            Update_Busy_Status(false);
        }

        private async Task RefreshDashboard_ForCurrentAppContext(bool buildNewTempTable, Dispatcher dispatcher)
        {
            if(App.CurrentScopeContainer == null)
                return;

            GeneralContext.pipeAENew?.WriteToLog("-- RefreshDashboard_ForCurrentAppContext -- ");
            GeneralContext.pipeAENew?.WriteToLog("Creating new subset from current app scope");
            var subset = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(dispatcher, true);
            await set_Subset(subset);

            GeneralContext.pipeAENew?.WriteToLog("Subset builds its own temp table");
            // The table is built after set_Subset, so the old table is dropped before the new one
            // exists.
            await subset.BuildTheTempTable(ActivitySubsetDefinition_VM.Contexts.DefaultDashboard);


            GeneralContext.pipeAENew?.WriteToLog("Getting parent node from core/scoped nodes.");
            var parentNode = SavedScopeChanges.GetParentNode(subset.core, subset.scopedNodes);
            // The children must be loaded before the per-child state counts can be fetched.
            if(!parentNode.ChildrenLoaded)
            {
                GeneralContext.pipeAENew?.WriteToLog("Parent node does not have children loaded, they will now be loaded.");
                await parentNode.LoadChildren(subset.core, dispatcher);
            }

            GeneralContext.pipeAENew?.WriteToLog($"Parent node '{parentNode.Description}' has {parentNode.Children!.Count} children, now LoadStateCountsForNodeAndChildren");
            await parentNode.FetchStateCountsForNodeAndChildren(subset.core, subset.TempTableRef, subset.filter.VisibleActivityStates, App.CurrentScopeContainer.GroupedActivityStates);

            scoped_StateCounts = await PivotNode_VM.GetStateCountSummaryForScopedNodes(parentNode, subset.scopedNodes, App.CurrentScopeContainer.GroupedActivityStates);
        }

        private async Task RefreshDashboard_ForRoot(Dispatcher dispatcher)
        {
            if(App.CurrentScopeContainer == null)
                return;
            GeneralContext.pipeAENew?.WriteToLog("-- RefreshDashboard_ForRoot -- ");
            var subset = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(dispatcher, true);
            await set_Subset(subset);

            // The root view reuses its cached table unless rootTempTable is empty. RefreshClicked
            // clears it, so an explicit refresh always rebuilds.
            if((rootTempTable == null) || (rootTempTable == ""))
            {
                GeneralContext.pipeAENew?.WriteToLog("Subset can't find an existing temp table to use, building a new one ");
                await subset.BuildTheTempTable(ActivitySubsetDefinition_VM.Contexts.DefaultDashboard);
                rootTempTable = subset.TempTableRef;
            }
            else
            {
                GeneralContext.pipeAENew?.WriteToLog("Subset re-uses existing temp table " + rootTempTable + " ");
                // The subset is marked loaded without building anything, so it serves from the
                // shared root table. set_Subset keeps this table when the subset is replaced,
                // while rootTempTable still holds its name.
                subset.TempTableRef = rootTempTable;
                subset.IsLoaded = true;
            }

            RaisePropertyChanged(nameof(DebugTempTableRef));

            GeneralContext.pipeAENew?.WriteToLog("Getting parent node from core/scoped nodes.");
            var parentNode = SavedScopeChanges.GetParentNode(subset.core, subset.scopedNodes);
            if(!parentNode.ChildrenLoaded)
            {
                GeneralContext.pipeAENew?.WriteToLog("Parent node does not have children loaded, they will now be loaded.");
                await parentNode.LoadChildren(subset.core, dispatcher);
            }

            GeneralContext.pipeAENew?.WriteToLog($"Parent node '{parentNode.Description}' has {parentNode.Children!.Count} children, now LoadStateCountsForNodeAndChildren");
            await parentNode.FetchStateCountsForNodeAndChildren(subset.core, subset.TempTableRef, subset.filter.VisibleActivityStates, App.CurrentScopeContainer.GroupedActivityStates);

            scoped_StateCounts = await PivotNode_VM.GetStateCountSummaryForScopedNodes(parentNode, subset.scopedNodes, App.CurrentScopeContainer.GroupedActivityStates);
        }

        public async Task RefreshClicked(Dispatcher dispatcher, WhatToRefresh whatToRefresh)
        {
            // Clears the cached root table so every refresh path rebuilds it.
            this.rootTempTable = "";
            switch(whatToRefresh)
            {
                case WhatToRefresh.JustDashboard:
                    await RefreshDashboard(dispatcher);
                    break;
                case WhatToRefresh.CurrentPivotRoot_and_Dashboard:
                    await ReloadCurrentPivotRoot_and_Dashboard(dispatcher);
                    break;
                case WhatToRefresh.PivotCombo_and_PivotTree_and_Dashboard:
                    await pivottrees_vm.ResetAndRefreshPivotTreeCombo();
                    break;
                case WhatToRefresh.InPlace:
                    // In-app refresh: keep the tree combo's selection (same
                    // data source), then reload — stays on the dashboard.
                    // No core -> nothing selected yet -> fresh load.
                    bool reloaded = pivottrees_vm.core != null
                        && await pivottrees_vm.ReloadPivotTreeComboKeepingSelection();
                    if(reloaded)
                        await ReloadCurrentPivotRoot_and_Dashboard(dispatcher);
                    else
                        await pivottrees_vm.ResetAndRefreshPivotTreeCombo();
                    break;
            }
        }

        private async Task ReloadCurrentPivotRoot_and_Dashboard(Dispatcher dispatcher)
        {
            var core = pivottrees_vm.core;
            // Expanded paths are captured before LoadChildren replaces the nodes, so ReExpand can
            // restore them.
            var expanded = core.ExpandedPaths();

            // `try` covers only the load/restore: the old `try` wrapped the
            // dashboard refresh too, so a single pre-existing exception (e.g.
            // Inboxes_VM.ClearItems) silently skipped it and the next Refresh
            // click re-reloaded the already-refreshed tree — the A->B, A->B,
            // A->B->C->A pattern the tester saw.
            try
            {
                Update_Busy_Status(true, "Refreshing pivot tree...");

                // A343: the scope currently cached on this dashboard holds
                // WHERE clauses bound to the OLD tree nodes; the tree reload
                // orphans them and KeepTempTable would keep serving the stale
                // scope (old Extra_N + clauses -> bogus PP_004). Hand the
                // current cache back first (owner drops at its kept location
                // or releases), so an unchanged scope rebuilds with fresh,
                // runnable clauses.
                if(core.TreeRoot_DataNode is PivotNode_VM { KeepTempTable: true } cachedRoot)
                {
                    // The ref is cleared before the drop, so a failed drop cannot leave the root
                    // pointing at the stale table.
                    var cachedLoc = cachedRoot.KeptTempTable;
                    cachedRoot.KeptTempTable = null;
                    await cachedRoot.DropTempTable(App.CurrentScopeContainer.CurrentPivotCore, cachedLoc);
                }

                await core.TreeRoot_DataNode.LoadChildren(core, dispatcher);
                await core.ReExpand(dispatcher, expanded);

                var prevScoped = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes;
                // Scoped nodes belong to the old tree, so they are remapped onto the reloaded
                // nodes. The root scope has nothing to remap.
                if(!isRoot && prevScoped != null && prevScoped.Count > 0)
                {
                    var rematched = await core.MatchNodes(dispatcher, prevScoped);
                    App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = rematched;
                }
            }
            catch(Exception ex)
            {
                Display.Notify("Error refreshing the pivot tree.", ex.Message, Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false);
            }

            // This runs outside the try, so a tree reload error is reported but the dashboard is
            // still refreshed.
            await RefreshDashboard(dispatcher);
        }
    }
}
