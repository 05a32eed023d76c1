/*
 * Drives the dashboard's pivot-tree combo, the "Assigned To Me" / "Entire Team" browse toggle, and
 * a back/forward history of dashboard scopes. Picking a combo index loads a new pivot core through
 * the app's current scope container, stores it in core and asks the parent dashboards view model
 * to refresh. A flag lets code change the index without starting that load. Each scope is captured
 * as a DashboardScope (tree id and name, folder value paths, browse flag) and visited into the
 * history. Going back or forward replays one by restoring the browse flag, then the tree, then the
 * folders, while a hold counter and a navigating flag stop the replay from being recorded
 * piecemeal or overlapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.WpfInterop;
using Telbevex.Base.Objects.PivotTree;
using PivotTreeTypeFilter = Telbevex.Base.Objects.PivotTree.PivotTreeTypeFilter;
using Telbevex.Desktop.MainInterface;
using PivotNode_VM = Telbevex.Base.ViewModels.Pivot.PivotNode_VM;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;


namespace Telbevex.Desktop.Dashboard
{

    public class PivotTreeDashboard_VM : Base_VM
    {
        PivotCoreWPF_VM                     _core;
        AllDashboards_VM                    parent_vm;
        
        public PivotCoreWPF_VM              core               
                                            {get {return _core;} 
                                            // The type-filter chip properties all read _core.pt,
                                            // so replacing the core must re-announce each of them
                                            // too.
                                            set { _core = value; 
        
                                                  RaisePropertyChanged("core");
        
                                                  RaisePropertyChanged(nameof(TypeFilterChipText));
                                                  RaisePropertyChanged(nameof(IsTypeFilterChipVisible));
                                                  RaisePropertyChanged(nameof(IsTypeFilterAllExcept));
                                                  RaisePropertyChanged(nameof(TypeFilterChipToolTip));

                                                }
                                            }


        /// <summary>
        /// Rebuilt from the current tree on every read, so the chip follows whatever core holds;
        /// when there is no core or tree, FromTree receives null.
        /// </summary>
        private PivotTreeTypeFilter TypeFilter =>
            PivotTreeTypeFilter.FromTree(_core?.pt);

        public bool IsTypeFilterChipVisible => TypeFilter.IsActive;

        public bool IsTypeFilterAllExcept => TypeFilter.Mode == PivotTreeTypeFilter.Modes.AllExcept;

        public string TypeFilterChipText =>
            TypeFilter.ChipText(_core?.pt?.TypeFilterPicks);

        public string TypeFilterChipToolTip =>
            string.Join(Environment.NewLine, TypeFilter.TooltipLines(_core?.pt?.TypeFilterPicks));

        /// <summary>
        /// -1 stands for no selection; it is also the value the bound combo sends back while it is
        /// being emptied.
        /// </summary>
        int         _PivotTreeComboSelectedIndex = -1;
        public int PivotTreeComboSelectedIndex
        {
            get { return _PivotTreeComboSelectedIndex; }
            set 
            {
                // Setting the same index again does nothing, which is why code that must force a
                // notification sets -1 first and then the wanted index.
                if (_PivotTreeComboSelectedIndex == value)
                    return;
                _PivotTreeComboSelectedIndex = value; 
                RaisePropertyChanged("PivotTreeComboSelectedIndex");
                // The load's task is not awaited here, so the setter returns while the tree is
                // still loading.
                if (_LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex)
                    SelectedIndexChanged_LoadNewTree_Happens_on_PropertyChanged();
            }
        }

        /// <summary>
        /// Every place that sets this to false restores it to true afterwards; if it stayed false,
        /// the user's picks in the combo would stop loading trees.
        /// </summary>
        bool _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = true;   // use this boolean to temporaryly 'cut-off' the load of a new pivot tree


        public ObservableCollection<PivotTree>  PivotTreeComboItems { get; private set; } = new ObservableCollection<PivotTree>();

        /// <summary>
        /// Holds the visited scopes; Visit adds one, and GoBack and GoForward return the
        /// neighbouring entry or null.
        /// </summary>
        readonly DashboardScopeHistory _history = new DashboardScopeHistory(20);

        public PivotTreeDashboard_VM(AllDashboards_VM parent_vm)
        {
            this.parent_vm      = parent_vm;
            // The commands start the async work and drop the task; each of these methods reports
            // its own errors. Back and Forward get their CanExecute re-queried by
            // RaiseHistoryChanged.
            BrowseMineCommand   = new CommandHandler( () => { _ = SetBrowseMineAsync(true); },  () => true );
            BrowseTeamCommand   = new CommandHandler( () => { _ = SetBrowseMineAsync(false); }, () => true );
            BackCommand         = new CommandHandler( () => { _ = GoBackAsync(); },             () => CanGoBack );
            ForwardCommand      = new CommandHandler( () => { _ = GoForwardAsync(); },          () => CanGoForward );
        }

        public ICommand BackCommand    { get; }
        public ICommand ForwardCommand { get; }

        /// <summary>
        /// While a replay is running, _navigating disables both directions, whatever the history
        /// holds.
        /// </summary>
        public bool CanGoBack    => !_navigating && _history.CanGoBack;
        public bool CanGoForward => !_navigating && _history.CanGoForward;

        public string BackTooltip
        {
            get
            {
                DashboardScope target = _history.BackTarget;
                return target == null ? "Nothing to go back to" : "Back to: " + DescribeScope(target);
            }
        }

        public string ForwardTooltip
        {
            get
            {
                DashboardScope target = _history.ForwardTarget;
                return target == null ? "Nothing to go forward to" : "Forward to: " + DescribeScope(target);
            }
        }

        string DescribeScope(DashboardScope target)
        {
            // Passes the current scope, the team-tree state and whether browsing can be toggled,
            // so Describe can word the target relative to where the user is now.
            return target.Describe(_history.Current, MainInterface.CurrentContext.SavedScope_VM.IsTeamTree(), CanToggleBrowse);
        }

        void RaiseHistoryChanged()
        {
            RaisePropertyChanged(nameof(CanGoBack));
            RaisePropertyChanged(nameof(CanGoForward));
            RaisePropertyChanged(nameof(BackTooltip));
            RaisePropertyChanged(nameof(ForwardTooltip));
            // Posted through the dispatcher so WPF re-queries the commands' CanExecute; when there
            // is no Application, nothing is posted.
            Application.Current?.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }


        public void ClearScopeHistory()
        {
            _history.Clear();
            RaiseHistoryChanged();
        }


        /// <summary>
        /// _historyHold counts open holds, and RecordScope ignores every call while it is above
        /// zero. _navigating is true only while GoToAsync applies a target.
        /// </summary>
        int  _historyHold;
        bool _navigating;


        /// <summary>
        /// The caller must dispose the returned object. Its Dispose lowers the count and calls
        /// RecordScope once, so a change made in several steps ends up as a single history entry.
        /// </summary>
        public IDisposable HoldScopeHistory()
        {
            _historyHold++;
            return new HistoryHold(this);
        }


        sealed class HistoryHold : IDisposable
        {
            PivotTreeDashboard_VM vm;
            bool done;

            public HistoryHold(PivotTreeDashboard_VM vm) { this.vm = vm; }

            public void Dispose()
            {
                // A second Dispose is ignored, so the counter is lowered only once per hold.
                if (done) return;
                done = true;
                vm._historyHold--;
                vm.RecordScope();
            }
        }


        public void RecordScope()
        {
            // With nested holds, only the release of the outermost one gets past this check and
            // records.
            if (_historyHold > 0)
                return;
            DashboardScope found = CurrentScope();
            if (found == null)
                return;
            _history.Visit(found);
            RaiseHistoryChanged();
        }


        /// <summary>
        /// Returns null when there is no scope container or no loaded tree, and RecordScope then
        /// records nothing.
        /// </summary>
        DashboardScope CurrentScope()
        {
            var  sc = App.CurrentScopeContainer;
            var  pt = core?.pt;
            if (sc == null || pt == null)
                return null;

            var                 folders = new List<DashboardScopeFolder>();
            List<PivotNode_VM>  nodes   = sc.gcw?.ScopedToPivotTreeNodes;
            // The folders are captured only when the parent is not at the root and the scoped
            // nodes are not the whole tree; otherwise the folder list stays empty.
            bool                restrict = !parent_vm.isRoot && !MainInterface.CurrentContext.SavedScope_VM.IsWholeTree(nodes);

            if (restrict)
                foreach (var node in nodes)
                {
                    var vals  = new List<string>();
                    var texts = new List<string>();
                    PivotNode_VM cur = node;
                    // Walks up to the level-0 root without including it, inserting at the front so
                    // the path reads from the top down. Example: a level-2 node "B" under level-1
                    // "A" gives vals ["A","B"]. Texts prefer Description, then the raw value, then
                    // an empty string.
                    while (cur?.Level > 0)
                    {
                        vals.Insert(0,  cur.RawAttribValue ?? string.Empty);
                        texts.Insert(0, cur.Description    ?? cur.RawAttribValue ?? string.Empty);
                        cur = cur.ParentNode as PivotNode_VM;
                    }
                    // A scoped node at level 0 yields an empty path and is left out.
                    if (vals.Count > 0)
                        folders.Add(new DashboardScopeFolder(vals, texts));
                }

            return new DashboardScope(pt.id, pt.D, folders, sc.BrowseMine);
        }


        /// <summary>
        /// True while SetBrowseMineAsync runs; GoToAsync refuses to start during it, and
        /// SetBrowseMineAsync likewise refuses while _navigating is set.
        /// </summary>
        bool _browseSwitching;

        public async Task GoBackAsync()    { await GoToAsync(back: true); }
        public async Task GoForwardAsync() { await GoToAsync(back: false); }


        async Task GoToAsync(bool back)
        {
            // A busy or missing container returns before the history is asked for a target.
            if (_navigating || _browseSwitching || App.CurrentScopeContainer == null)
                return;

            // The history is asked for the target before anything is applied, and a null target
            // means there is nowhere to go.
            DashboardScope target = back ? _history.GoBack() : _history.GoForward();
            if (target == null)
                return;

            // Raised right away so both buttons turn disabled during the awaits below.
            _navigating = true;
            RaiseHistoryChanged();
            // The hold makes any RecordScope call during the apply a no-op. The finally clears
            // _navigating before the hold is disposed, and the scope reached is then recorded as
            // one visit.
            using (HoldScopeHistory())
                try
                {
                    await ApplyScopeAsync(target);
                }
                catch (Exception ex)
                {
                    // Failures are shown to the user and not rethrown, and the hold is still
                    // released.
                    Display.Notify("Error", "Error going " + (back ? "back" : "forward") + ". '" + ex.Message + "'.", Display2.Category.Error);
                }
                finally
                {
                    _navigating = false;
                }
            // Raised again after the hold is released, so the buttons re-enable and the tooltips
            // show the new neighbours.
            RaiseHistoryChanged();
        }


        /// <summary>
        /// Restores the browse flag first, so the tree load or in-place refresh that follows runs
        /// with the user limit already set. Then it restores the tree, and then the folders.
        /// </summary>
        async Task ApplyScopeAsync(DashboardScope target)
        {
            var sc              = App.CurrentScopeContainer;
            var dispatcher      = Application.Current.Dispatcher;

            // When toggling is not allowed, the target's browse flag is ignored.
            bool teamSwitch = CanToggleBrowse && sc.BrowseMine != target.BrowseMine;
            if (teamSwitch)
                ApplyBrowseMine(target.BrowseMine);


            if (core?.pt?.id != target.PivotTreeId)
            {
                // The combo switch does not load anything. If the tree id is no longer listed, the
                // user is told, and a browse flag that was already switched is still refreshed
                // into the current tree before stopping.
                if (!SwitchToPivotTree_ComboBoxOnly(target.PivotTreeId))
                {
                    Display.Notify("Pivot tree not found", $"The pivot tree '{target.PivotTreeName}' is no longer there.", Display2.Category.Error);
                    if (teamSwitch)
                        await parent_vm.RefreshClicked(dispatcher, AllDashboards_VM.WhatToRefresh.InPlace);
                    return;
                }
                // Loads explicitly because the combo switch had the load turned off. A fresh load
                // leaves the parent at the root, which already matches a whole-tree target.
                await SelectedIndexChanged_LoadNewTree_Happens_on_PropertyChanged();
                if (target.IsWholeTree)
                    return;

            }
            else if (teamSwitch)
                await parent_vm.RefreshClicked(dispatcher, AllDashboards_VM.WhatToRefresh.InPlace);

            // A whole-tree target on the tree already shown needs a reset only when the parent is
            // narrowed to some folders and has a context to reset.
            if (target.IsWholeTree)
            {
                var bc = parent_vm.vm_Context;
                if (!parent_vm.isRoot && !MainInterface.CurrentContext.SavedScope_VM.IsWholeTree(sc.gcw.ScopedToPivotTreeNodes) && bc != null)
                    await bc.ResetScopeAsync();
                return;
            }


            // Folder paths are matched again by their values in the tree as it is now. Only the
            // folders found are scoped; if none match, the scope is left as it was.
            List<PivotNode_VM>                  nodes = await FindFoldersAsync(target, dispatcher);
            if (nodes.Count == 0)
            {
                Display.Notify("Folders not found", $"'{target.Where(MainInterface.CurrentContext.SavedScope_VM.IsTeamTree())}' is no longer in this tree.", Display2.Category.Error);
                return;
            }
            await SavedScopeChanges.ScopeToPivotTreeNodes(core, nodes);
        }


        /// <summary>
        /// Each folder path is followed from the root one value per level. Children that are not
        /// loaded yet are loaded before the lookup. A value that is missing ends that path, and the
        /// folder is dropped. Example: Values ["A","B"] gives root → A → B; if B is gone, only the
        /// other folders are returned.
        /// </summary>
        async Task<List<PivotNode_VM>> FindFoldersAsync(DashboardScope target, Dispatcher dispatcher)
        {
            var  found = new List<PivotNode_VM>();
            var  root  = core?.TreeRoot_DataNode as PivotNode_VM;
            if (root == null)
                return found;

            foreach (var folder in target.Folders)
            {
                var node = root;
                foreach (var value in folder.Values)
                {
                    if (node.HasChildren && !node.ChildrenLoaded)
                        await node.LoadChildren(core, dispatcher);

                    // Looks up one value at a time so that each level can be loaded before the
                    // next lookup.
                    node = PivotTreeHelpers.FindByPath(node, new[] { value });
                    if (node == null)
                        break;
                }
                // An empty path leaves node at the root, and the root is not a folder, so it is
                // not added.
                if (node != null && node != root)
                    found.Add(node);
            }
            return found;
        }


        public  string                         BrowseMineCaption => "Assigned To Me";
        public  string                         BrowseTeamCaption => "Entire Team";

        /// <summary>
        /// Both a scope container and a role that BrowseScopeRules allows to toggle are needed.
        /// </summary>
        public  bool                           CanToggleBrowse   => App.CurrentScopeContainer is not null && BrowseScopeRules.CanToggle(App.CurrentRole);
        /// <summary>
        /// Without a scope container this reads false, so IsBrowseTeam reads true.
        /// </summary>
        public  bool                           IsBrowseMine      => App.CurrentScopeContainer?.BrowseMine ?? false;
        public  bool                           IsBrowseTeam      => ! IsBrowseMine;

        public  ICommand                       BrowseMineCommand { get; }
        public  ICommand                       BrowseTeamCommand { get; }


        public void RaiseBrowseScopeChanged()
        {
            RaisePropertyChanged(nameof(CanToggleBrowse));
            RaisePropertyChanged(nameof(IsBrowseMine));
            RaisePropertyChanged(nameof(IsBrowseTeam));
        }


        public async Task SetBrowseMineAsync(bool mine)
        {
            var sc = App.CurrentScopeContainer;
            
            // When the switch is refused, the properties are still raised, so a toggle button the
            // user just clicked snaps back to the real state.
            if (sc == null || !CanToggleBrowse || _browseSwitching || _navigating || sc.BrowseMine == mine)
            { 
                RaiseBrowseScopeChanged();
                return;
            }

            // Set for the whole refresh, so a second toggle or a back/forward replay cannot start
            // in the middle.
            _browseSwitching = true;
            try
            {
                ApplyBrowseMine(mine);
                await parent_vm.RefreshClicked(Application.Current.Dispatcher, AllDashboards_VM.WhatToRefresh.InPlace);                     // In-place: re-scope the current tree instead of reloading the pipe + all pivot trees (which would also reset the search box)
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error switching the view. '{ex.Message}'.", Display2.Category.Error);
            }
            finally
            {
                _browseSwitching = false;
                // Raised in finally so the toggle shows the real state even when the refresh
                // threw.
                RaiseBrowseScopeChanged();
            }
        }


        /// <summary>
        /// The caller must make sure a scope container exists, because it is used without a null
        /// check. limitTo is the current user's id only in "mine" mode with a known user, and 0
        /// otherwise. Example: mine with user id 42 gives 42, and team gives 0. The container's
        /// filter and the core's filter both get it, so they agree.
        /// </summary>
        void ApplyBrowseMine(bool mine)
        {
            var sc = App.CurrentScopeContainer;
            sc.BrowseMine = mine;
            int limitTo = mine ? sc.CurrentUserAE?.id ?? 0 : 0;

            if (sc.CurrentPivotTreeFilter != null)
                sc.CurrentPivotTreeFilter.limitToUserAE_id = limitTo;
            if (core?.Filter != null)
                core.Filter.limitToUserAE_id = limitTo;

            RaiseBrowseScopeChanged();
        }


        #region ------------ PivotTreeCombo ----------



        /// <summary>
        /// Empties the combo, fetches the project or team pivot trees and fills the combo in
        /// InComboOrder. It then selects the first tree without the setter's load, and finally
        /// loads that tree once, awaited.
        /// </summary>
        public async Task ResetAndRefreshPivotTreeCombo()
        {
            // The bound combo sends -1 back as it empties, which must not start a load.
            _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = false;
            PivotTreeComboItems.Clear();
            _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = true;
            RaiseBrowseScopeChanged();
            List<Tier1>     existing    = await Tools.AE.GetRelChildMatchesAsTier1Async(App.Proj_or_TeamAE().id, new List<int>() { (int) Telbevex.Base.Rel.RelTypes.Project_PivotTree, (int) Telbevex.Base.Rel.RelTypes.Team_PivotTree }, [(int) Telbevex.Base.Objects.ObjTypes.PivotTree]);
            // With no trees, a default one is created and fetched again, but only for roles with
            // project or team access; otherwise the combo stays empty and no tree is loaded.
            if (existing == null || existing.Count == 0)
                if (Telbevex.Base.TelbevexConstants.HasProjectAccess(App.CurrentRole) || Telbevex.Base.TelbevexConstants.HasTeamAccess(App.CurrentRole))
                {
                    List<int>   lyrsIds     = App.CurrentScopeContainer.CachedLayers.ids();
                    await Tools.AE.CreateDefaultPivotTreeAsync(App.Proj_or_TeamAE().id, "Activities By Type", lyrsIds);
                    existing = await Tools.AE.GetRelChildMatchesAsTier1Async(App.Proj_or_TeamAE().id, new List<int>() { (int) Telbevex.Base.Rel.RelTypes.Project_PivotTree, (int) Telbevex.Base.Rel.RelTypes.Team_PivotTree }, [(int) Telbevex.Base.Objects.ObjTypes.PivotTree]);
                }

            foreach (var pt in InComboOrder(existing))
                PivotTreeComboItems.Add(pt);


            _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = false;

            // because the 'NodesSourceSortBy' property in the app settings changes the way the pivot trees are presented
            // in the dashboard, we've got to go through a 'fake' combobox selection change to update the dashboard with
            // the correct sorted nodes of the same currently selected pivot tree in the combobox...

            try
            {
                // Going through -1 guarantees a change notification even when the index was
                // already 0; with the flag off, neither change starts a load.
                PivotTreeComboSelectedIndex = -1;
                PivotTreeComboSelectedIndex = 0;
            }
            finally
            {
                _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = true;
            }

            // A single awaited load replaces the unawaited one the setter would have started; an
            // empty combo loads nothing.
            if (PivotTreeComboItems.Count > 0)
                await SelectedIndexChanged_LoadNewTree_Happens_on_PropertyChanged();

        }


        /// <summary>
        /// Sorts by relation Seq, then by object id, with a missing value counting as 0. Entries
        /// whose object is not a PivotTree are dropped. Example: (Seq 2, id 5), (1, 9), (1, 3)
        /// gives ids 3, 9, 5.
        /// </summary>
        static List<PivotTree> InComboOrder(List<Tier1> existing)
        {
            if (existing == null)
                return new List<PivotTree>();
            return existing.OrderBy((Tier1 t) => t.rel0?.Seq ?? 0)
                .ThenBy((Tier1 t) => t.o1?.id ?? 0)
                .Select(t => t.o1)
                .OfType<PivotTree>()
                .ToList();
        }


        /// <summary>
        /// Returns false when no tree is loaded or the loaded tree has disappeared from the fresh
        /// list. Returns true when the list is unchanged by id and name, or after it has been
        /// rebuilt with the same tree highlighted and nothing reloaded.
        /// </summary>
        public async Task<bool> ReloadPivotTreeComboKeepingSelection()
        {
            int     chosen_id   = core?.pt?.id ?? 0;
            if (chosen_id <= 0)
                return false;

            List<Tier1>     list    = await Tools.AE.GetRelChildMatchesAsTier1Async(App.Proj_or_TeamAE().id,
                                                                                    new List<int>() { (int) Telbevex.Base.Rel.RelTypes.Project_PivotTree, (int) Telbevex.Base.Rel.RelTypes.Team_PivotTree },
                                                                                    [(int) Telbevex.Base.Objects.ObjTypes.PivotTree]);
            var fresh = InComboOrder(list);
            int chosen_idx  = fresh.FindIndex(pt => pt.id == chosen_id);
            if (chosen_idx < 0)
                return false;

            if (fresh.Select(pt => (pt.id, pt.D)).SequenceEqual(PivotTreeComboItems.Select(pt => (pt.id, pt.D))))
                return true;

            // rebuild the items in place (without SelectedIndex reloading) and re-highlight the tree in its new position
            _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = false;
            try
            {
                PivotTreeComboItems.Clear();
                foreach (var pt in fresh)
                    PivotTreeComboItems.Add(pt);
                PivotTreeComboSelectedIndex = -1;
                // -1 first forces the notification even when the tree keeps its old index.
                PivotTreeComboSelectedIndex = chosen_idx;
            }
            finally
            {
                _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = true;
            }
            return true;
        }


        /// <summary>
        /// This is called when the combobox in the activities dashboard has changed the pivot tree it has selected
        /// </summary>
        public async Task SelectedIndexChanged_LoadNewTree_Happens_on_PropertyChanged()
        {
            // The previous core's kept temp table is dropped before anything else, even when the
            // combo turns out to have no valid selection below.
            if (App.CurrentScopeContainer.CurrentPivotCore is not null)
            {
                var rootNode = (PivotNode_VM) App.CurrentScopeContainer.CurrentPivotCore.TreeRoot_DataNode;
                if (rootNode is not null && rootNode.KeepTempTable)
                    await rootNode.DropTempTable(App.CurrentScopeContainer.CurrentPivotCore, rootNode.KeptTempTable);    // drop temp table from prev pivot tree (which had a start level > 0)
            }

            
            try
            {
                // The guard sits inside the try, so an early return still passes through finally
                // and clears the busy status.
                if (PivotTreeComboItems.Count == 0 || PivotTreeComboSelectedIndex < 0)
                    return;
                PivotTree selectedPivotTree = PivotTreeComboItems[PivotTreeComboSelectedIndex];
                if (selectedPivotTree is null)
                    return;

                GeneralContext.pipeAENew?.WriteToLog($"-- PivotTreeDashboard_VM.SelectedIndexChanged_LoadNewTree is about to set  App.CurrentScopeContainer.CurrentPivotCore, keepTempTableForRootNode = {true} -- ");

                parent_vm.Update_Busy_Status(true, $"Loading pivot tree '{selectedPivotTree.D}'...");

                // The container is told the tree before the new core is built. Its scoped nodes
                // are then cleared, so the new tree starts unscoped.
                App.CurrentScopeContainer.gcw.ScopedToPivotTree = selectedPivotTree;
                core = await App.CurrentScopeContainer.GetNewPivotTreeCore(selectedPivotTree, true, true, true);            
                App.CurrentScopeContainer.CurrentPivotCore = core;
                App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = null;

                // A null core has already been stored in the container; the refresh is skipped and
                // the busy status is cleared in finally.
                if (core is null)
                    return;

                GeneralContext.pipeAENew?.WriteToLog("-- PivotTreeDashboard_VM.SelectedIndexChanged_LoadNewTree has finished! (now raising the SelectedPivotTreeChanged event) -- ");


                PivotNode_VM    rootNode_VM = (PivotNode_VM) core.TreeRoot_DataNode;
                // The parent is put back at the root and handed the new root's kept temp table
                // before it refreshes.
                parent_vm.isRoot            = true;
                parent_vm.rootTempTable     = rootNode_VM.KeptTempTable;

                await parent_vm.RefreshDashboard(Application.Current.Dispatcher);
                return;

            }
            catch (Exception ex) 
            { 
                Display.Notify("Error", $"Error loading pivot tree. '{ex.Message}'.", Display2.Category.Error);
            }
            finally
            {
                parent_vm.Update_Busy_Status(false, "");
            }
            return;
        }



        /// <summary>
        /// Searches the combo linearly by tree id and selects it with the load turned off; the
        /// caller must start the load itself. Returns false when the id is not listed.
        /// </summary>
        public bool SwitchToPivotTree_ComboBoxOnly(int pt_id)
        {
            int     idx     = 0;
            foreach (var ptree in PivotTreeComboItems)
            {
                if (ptree.id == pt_id)
                {
                    _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = false;
                    PivotTreeComboSelectedIndex = idx;
                    _LoadNewTree_OnChangeOf_PivotTreeComboSelectedIndex = true;
                    return true;
                }
                idx++;
            }
            return false;
        }

        #endregion
    }
}
