using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.GeneralControls.ActivityListView;
using Telbevex.Desktop.GeneralControls.QuickSearch;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.UI.Core.Toolsets;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Represents the subset of activities the user is currently working with.
    /// Contains their custom filter states, the SavedScope, PivotCore, ScopedNodes.
    /// Note: SavedScope can be null. In which case the subset represents the Current app user's PivotTree.
    /// </summary>
    public class ActivitySubsetDefinition_VM : Telbevex.WpfInterop.Base_VM, System.IDisposable
    {
        /// <summary>
        /// Which consumer a temp table is built for; BuildTheTempTable sets a different extra
        /// column flag on the filter for each.
        /// </summary>
        public enum Contexts
        {
            DefaultDashboard = 1,
            Spreadsheet = 2,
        }

        /// <summary>
        /// Which column of the parent rows the ids stored on the saved scope are matched against
        /// when the parent where clause is built.
        /// </summary>
        public enum MatchOn
        {
            AttribValue = 1,
            E_id = 2,
        }

        private bool disposedValue;

        public SavedScope savedScope { get; private set; }
        public Telbevex.Base.Objects.PivotTree.SavedReport sso { get; set; }

        public Telbevex.Base.ViewModels.Pivot.PivotCore_VM core { get; set; }
        public List<PivotNode_VM> scopedNodes { get; set; }
        public PivotTreeFilter filter { get; set; }



        public bool IsLoaded { get; set; } // sometimes when entering a PivotTree we "InitAsync" before the core is finished loading i.e. repeat clicks on left panel

        public bool DataSourceIsPivotTree
        {
            // True only for a tree scope that resolved at least one node; a tree scope whose init
            // returned early leaves scopedNodes null and reads false here.
            get => savedScope != null && savedScope.C == SavedScope.ScopeSource.PivotTree && scopedNodes != null && scopedNodes.Count > 0;
        }

        public bool DataSourceIsPivotTreeAndHasAnotherLevel
        {
            // Same test as DataSourceIsPivotTree plus a check of the first scoped node only, so a
            // mixed selection is judged by its first entry.
            get => savedScope != null && savedScope.C == SavedScope.ScopeSource.PivotTree && scopedNodes != null && scopedNodes.Count > 0 && !scopedNodes[0].isFinalLevel;
        }

        public SavedScope_VM vm_Context { get; set; }
        public ActivitySubsetDefinition_VM(SavedScope ss)
        {
            savedScope = ss;
        }

        /// <summary>
        /// Shares savedScope and the scopedNodes list with the source, but gets its own filter and
        /// context, so filter edits on the copy don't reach the original. Throws if filter is null.
        /// </summary>
        public ActivitySubsetDefinition_VM ClonePartial()
        {
            ActivitySubsetDefinition_VM d2 = new ActivitySubsetDefinition_VM(this.savedScope);

            if (core != null && core is PivotCoreWPF_VM wpfCore)
            {
                d2.core = wpfCore.ClonePartial();
            }
            d2.scopedNodes = scopedNodes;
            d2.filter = filter.Clone();

            if (d2.core != null)
            {
                // Point the cloned core at the cloned filter so core and subset read one filter
                // object, as InitAsync leaves them.
                d2.core.Filter = d2.filter; // new filter, but all in one place
            }

            d2.vm_Context = new SavedScope_VM(this.savedScope, new CachedImages());
            d2.IsWholeTreeOfCurrentApp = this.IsWholeTreeOfCurrentApp;
            if (d2.IsWholeTreeOfCurrentApp)
            {
                d2.vm_Context.ShowWholeTree();
            }

            return d2;
        }

        public bool IsWholeTreeOfCurrentApp { get; private set; }
        /// <summary>
        /// True when this subset spans every team the user can access
        /// (SavedScope.ScopeSource.AllTeams).
        /// </summary>
        public bool ShowsEveryTeam => savedScope?.C == SavedScope.ScopeSource.AllTeams;
        /// <summary>
        /// Fills filter, core and scopedNodes according to the scope source, then builds the
        /// display context. Throws when no filter came out, which happens when a tree scope returns
        /// early or the search yields no result list.
        /// </summary>
        public async Task InitAsync(System.Windows.Threading.Dispatcher dispatcher, bool IfPivotTree_ReuseCurrentAppTree, Telbevex.Base.Objects.PivotTree.SavedReport sso = null)
        {
            this.sso = sso;
            switch (savedScope.C)
            {
                case SavedScope.ScopeSource.PivotTree:
                    {
                        // A stored scope (id above zero) loads its own tree; otherwise the caller
                        // chooses between the live app tree and the tree id held in the scope's
                        // system attributes.
                        if (savedScope.id > 0) await Init_ExtraPivotTreeStuff_FromActualSavedScopeAsync();
                        else if (IfPivotTree_ReuseCurrentAppTree) await Init_ExtraPivotTreeStuff_FromCurrentAppAsync();
                        else await Init_ExtraPivotTreeStuff_FromTempSavedScopeAsync();

                    }
                    break;
                case SavedScope.ScopeSource.SavedSearch:
                    {
                        await Init_FromSavedScope_SearchAsync();
                    }
                    break;
                case SavedScope.ScopeSource.ActivityIds:
                case SavedScope.ScopeSource.FlaggedActivities:
                    {
                        await Init_FromSavedScope_Cat_and_Param1Async(PivotTreeLevel.Category.AE_ActivityIds, MatchOn.AttribValue);
                    }
                    break;
                case SavedScope.ScopeSource.Assets:
                    {
                        await Init_FromSavedScope_Cat_and_Param1Async(PivotTreeLevel.Category.World_ViewHierarchy, MatchOn.AttribValue);
                    }
                    break;
                case SavedScope.ScopeSource.UserDrivenEvents:
                    {
                        await Init_FromSavedScope_Cat_and_Param1Async(PivotTreeLevel.Category.AE_UserDrivenEvent, MatchOn.AttribValue);
                    }
                    break;
                case SavedScope.ScopeSource.AllTeams:
                    {
                        // open everything and all teams
                        await Init_FromSavedScope_Cat_and_Param1Async(PivotTreeLevel.Category.AE_AssignedTeam, MatchOn.E_id);
                        // Every-team view starts from the default states without deleted ones and
                        // adds states 7 and 16, then clears the team and user limits so only the
                        // project bounds the query.
                        filter.VisibleActivityStates = App.CurrentScopeContainer.GetDefaultVisibleStates_ExcludingDeleted();
                        filter.VisibleActivityStates.Add(7);
                        filter.VisibleActivityStates.Add(16);
                        filter.limitToTeamAE_id = 0;
                        filter.limitToTeamTelbevex_id = 0;
                        filter.limitToUserAE_id = 0;
                        // Falls back to the captured project when no separate AE project is set.
                        filter.Proj_or_Team_AE_id = App.CurrentScopeContainer.projAE?.id ?? App.CurrentScopeContainer.cap.project.id;
                    }
                    break;

            }
            // The tree branches can return before assigning a filter; failing here keeps the
            // context below from being built on nothing.
            if (filter == null)
                throw new System.Exception("Filter is null");

            vm_Context = new SavedScope_VM(savedScope, new CachedImages());
            vm_Context.ApplyCustomFilter(filter, new CachedImages());
            if (IsWholeTreeOfCurrentApp)
            {
                vm_Context.ShowWholeTree();
            }

            // Extra stuff for Team breakdown reports, following on from an initial behaviour where we just look at ALL activities for selected teams
            if (sso != null && sso.C == SavedReport.SpecialConditions.TeamBreakdown)
            {
                // Runs after the context exists because the kept-table path re-applies the filter
                // to vm_Context.
                await InitAsync_Special_TeamBreakdown(dispatcher, sso);
            }




        }
        /// <summary>
        /// A "SavedReport" has been acquired ... i.e. a tree and filter that are running on the client + specifics for a Team-based report
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <param name="sso"></param>
        /// <returns></returns>
        private async Task InitAsync_Special_TeamBreakdown(System.Windows.Threading.Dispatcher dispatcher, SavedReport sso)
        {
            PivotSelection s;
            string keptTempTable;
            PivotNode_VM results;
            // Only when the report keeps its temp table is the core filter rewritten; the user's
            // visible states then override the core's while its category and params are copied
            // back into this filter.
            if (sso.KeepTempTableWhenWeInit && core.Filter != null) // note: the sso can opted-to keep a selection of Activities (their ids and attributes) in a temp table, saving us having to re-retrieve the list of Activities again after returning from any of the parent RegularTreeSelector.PickNodesAndFilter actions.
            { // but if we are staying within that parent dialog, we don't want to make assumptions about the Activity State! So we set everything to what the user wants! (User can set either to only Live/Finished or some other subset.)
                if (filter?.VisibleActivityStates != null) // error trapping for tests
                {
                    var newCore_vm_filter = core.Filter.Clone();
                    newCore_vm_filter.VisibleActivityStates = filter.VisibleActivityStates.ToList(); // important - use our filter so we can adjust activity state (e.g. Live and Finished) while in these parent dialogues // note: if we allow different filters at the different levels, we can do squish by filtering out Trash
                    core.Filter = newCore_vm_filter; // note: on the PivotCore_VM, Filter uses GenericCore_VM's, where it replicates the VisibleActivityStates, SortByAtt, and PivotTreeType properties to the base level (Filter can only be set using the PivotTreeFilter type, not this overload, but it copies it from this!)
                    this.filter.Category = newCore_vm_filter.Category;
                    this.filter.param1 = newCore_vm_filter.param1;
                    this.filter.param2 = newCore_vm_filter.param2;
                    this.filter.param3 = newCore_vm_filter.param3;
                    vm_Context?.ApplyCustomFilter(this.filter, new CachedImages());
                }
            }



            var c = (PivotCoreWPF_VM)this.core;
            s = new PivotSelection(this.core, this.scopedNodes);
            // A whole-tree selection is reduced to the tree root so the team levels are
            // added once at the top rather than under each chosen node.
            if (s.selectionType == PivotSelection.SelectionType.NullOrRootNode)
            {
                this.scopedNodes = new List<PivotNode_VM>();
                this.scopedNodes.Add((PivotNode_VM)((PivotCoreWPF_VM)core).TreeRoot_DataNode);
            }

            PivotTeamLevels.UseTeamLevels(c, scopedNodes); // note scopedNodes can be MULTIPLE assets, project, teams... whatever they have chosen - and it adds TeamLevels at the top of the tree



            // The kept table name is read from system attribute 0 of the report; null makes
            // LoadAsync build afresh.
            keptTempTable = sso.KeepTempTableWhenWeInit ? sso.SystemAtts[0].DataRec.vString() : null; // note - the TempTableRef used to create this PivotSelection was the exact same temp table, so we use this again here to save time!


            results = await PivotTeamLevels.LoadAsync(c, scopedNodes, this.filter.VisibleActivityStates, App.CurrentScopeContainer.GroupedActivityStates, keptTempTable, System.Windows.Application.Current.Dispatcher, ThrowIfTeamBuildFailed);

            // note - this saveScope is an ephemeral scope, i.e. we are just carrying out an action and are about to discard all this stuff! ... not popping new tabs.
            // So we need to tell the caller what data was tweaked in this process because they may need it if they proceed (e.g. to make a chart they need the new temp table etc.) 
            if (results != null)
            {
                // The caller discards this subset, so the resulting node and its temp table are
                // handed back through the report and TempTableRef.
                sso.OutputScopedNode = results;
                TempTableRef = results.KeptTempTable;
            }


        }

        /// <summary>
        /// If the team build failed (e.g. none of the teams had activities) the node keeps
        /// its error — surface it through the existing failure path or we'd silently
        /// build against a table that doesn't exist.
        /// </summary>
        private static void ThrowIfTeamBuildFailed(PivotNode_VM node)
        {
            // LastBuildError lives on the WPF node type — check the concrete node type.
            if (node is PivotNodeWPF_VM roWpf && roWpf.LastBuildError is { } combined)
            {
                // Turns a node-level build error into an exception so callers don't go on with a
                // table that was never made.
                throw new TeamScopeBuildException(combined);
            }
        }





        #region SearchText support

        /// <summary>
        /// Ids are a comma list in system attribute 6; if that is unloaded, all system records are
        /// fetched first and stored on the scope. An empty or non-numeric entry makes int.Parse
        /// throw.
        /// </summary>
        private async Task Init_FromSavedScope_Cat_and_Param1Async(PivotTreeLevel.Category cat, MatchOn matchOn)
        {
            var actIds = (savedScope.SystemAtts[6].DataRec ?? (savedScope.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(savedScope))[6].DataRec).vString().Split(',').Select(x => int.Parse(x)).ToList();
            filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            string parWhere = "";
            switch (matchOn)
            {
                case MatchOn.AttribValue:
                    // Example: category value 5 with ids 3,8 gives " Attrib_a = 5 and Attrib_Value
                    // in (3,8) ". An empty id list leaves "in ()".
                    parWhere = $" Attrib_a = {(int)cat} and Attrib_Value in ({string.Join(",", actIds)}) ";
                    break;
                case MatchOn.E_id:
                    parWhere = $" Attrib_a = {(int)cat} and E_id in ({string.Join(",", actIds)}) ";
                    break;
            }
            filter.parentWhere = parWhere;
        }



        #endregion
        #region PivotTree support

        private async Task Init_ExtraPivotTreeStuff_FromTempSavedScopeAsync()
        {
            // Without system records or a positive tree id (attribute 11) nothing is set and
            // InitAsync then throws on the null filter.
            if (savedScope.SystemAtts == null) return;

            int PivotTreeId = 0;
            PivotTreeId = (int)savedScope.SystemAtts[11].DataRec.vDouble();
            if (PivotTreeId <= 0) return;

            this.filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            this.filter.PopulateFromSavedScope(savedScope);

            var treeloaded = await Tools.AE.GetEntireLoadedPivotTreeAsync(PivotTreeId);

            this.core = await App.CurrentScopeContainer.GetNewPivotTreeCore(treeloaded, false, false);
            var dn = (PivotNodeWPF_VM)core.TreeRoot_DataNode;
            var sn = savedScope.SystemAtts[9].DataRec.vString();
            var ss = savedScope.SystemAtts[10].DataRec.vString();
            // Attributes 9 and 10 hold the serialised scoped nodes; an empty result falls back to
            // the root so the scope is never empty.
            this.scopedNodes = PivotNode_VM.Deserialise(core, dn, sn, ss); //ok

            if (scopedNodes.Count == 0) scopedNodes.Add((PivotNode_VM)core.TreeRoot_DataNode);



        }

        private async Task Init_ExtraPivotTreeStuff_FromActualSavedScopeAsync()
        {
            // Records are loaded only when attribute 0 is missing, assuming the others come with
            // it.
            if (savedScope.SystemAtts[0].DataRec == null)
                savedScope.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(savedScope);

            this.filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            this.filter.PopulateFromSavedScope(savedScope);

            var dbrows = await Tools.AE.GetRelParentMatchesAsync(new List<int> { savedScope.id }, (int)Telbevex.Base.Rel.RelTypes.PivotTree_SavedScope);
            // No tree linked through relation 68 leaves core and nodes unset, though the filter is
            // already made.
            if (dbrows == null || dbrows.Count == 0) { return; }

            var treeloaded = (PivotTree)dbrows.FirstOrDefault().o1;
            this.core = await App.CurrentScopeContainer.GetNewPivotTreeCore(treeloaded, false, false);
            // Shares the filter object with the core so later where-clause updates reach both.
            this.core.Filter = this.filter;
            var dn = (PivotNodeWPF_VM)core.TreeRoot_DataNode;
            var sn = savedScope.SystemAtts[9].DataRec.vString();
            var ss = savedScope.SystemAtts[10].DataRec.vString();
            this.scopedNodes = PivotNode_VM.Deserialise(core, dn, sn, ss); //ok

            if (scopedNodes.Count == 0) scopedNodes.Add((PivotNode_VM)core.TreeRoot_DataNode);
            SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(core, scopedNodes, filter);
        }

        private async Task Init_ExtraPivotTreeStuff_FromCurrentAppAsync()
        {
            var curTree = App.CurrentScopeContainer.gcw.ScopedToPivotTree;
            this.core = App.CurrentScopeContainer.CurrentPivotCore;
            if (this.core == null || this.core.TreeRoot_DataNode == null) return;

            // Cloned so edits here don't change the app's live filter.
            this.filter = App.CurrentScopeContainer.CurrentPivotTreeFilter.Clone();

            // Copies the app's node list, so adding a parent below doesn't alter the app's
            // selection.
            this.scopedNodes = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes == null ? new List<PivotNode_VM>() :
                new List<PivotNode_VM>(App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes);
            // Taken before an empty selection is padded with the parent node, so an empty app
            // selection is judged as it stood.
            IsWholeTreeOfCurrentApp = SavedScope_VM.IsWholeTree(this.scopedNodes);

            if (scopedNodes.Count == 0)
            {
                var parentNode = SavedScopeChanges.GetParentNode(core, scopedNodes);
                scopedNodes.Add(parentNode);
            }
            SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(core, scopedNodes, filter);

            var scopedToNodesStringArray = HelperClasses.GetScopedToNodesStringArray(scopedNodes);
            // Writes the tree, filter and nodes into the temporary saved scope so it can be
            // rebuilt later.
            SavedScopeChanges.Populate_PivotTree(savedScope, core, curTree, filter, scopedNodes, scopedToNodesStringArray);
        }
        #endregion



        private async Task Init_FromSavedScope_SearchAsync()
        {
            QuickSearch_VM vm = new QuickSearch_VM { IsExternalSearchEnabled = false };
            vm.SearchText = savedScope.D;
            await vm.Go();
            List<ActivityListItem_VM> results = vm.ActivityResults.ToList();

            // convert the search results to the format needed for the tree
            List<int> ids = new List<int>();
            // A null result list leaves filter null, which makes InitAsync throw; an empty list
            // gives an empty "in ()" clause.
            if (results == null) { filter = null; return; }
            foreach (var item in results)
            {
                ids.Add(item._ai.id);
            }

            filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            string parWhere = $" Attrib_a = {(int)PivotTreeLevel.Category.AE_ActivityIds} and Attrib_Value in ({string.Join(",", ids)}) ";
            filter.parentWhere = parWhere;
        }


        public string TempTableRef { get; set; }
        public string LastBuildError { get; private set; }

        /// <summary>
        /// The project id is passed only for saved searches and stays zero when the current AE
        /// object is a team. LastBuildError is cleared first so a search build doesn't report an
        /// old tree error.
        /// </summary>
        public async Task BuildTheTempTable(Contexts context)
        {
            int Proj_or_Team_AE_id = 0;
            if (App.Proj_or_TeamAE().A == ObjTypes.Project) Proj_or_Team_AE_id = App.Proj_or_TeamAE().id;

            if (filter != null)
            {
                switch (context)
                {
                    case  Contexts.DefaultDashboard:
                       filter.includeAttValue = 1; // could be some groups
                        break;
                    case  Contexts.Spreadsheet:
                        filter.includeRulesetInfo = 1; // don't need groups, we have columns for rules
                        break;
                }
            }

            LastBuildError = null;
            switch (this.savedScope.C)
            {
                case SavedScope.ScopeSource.PivotTree:
                case SavedScope.ScopeSource.ActivityIds:
                case SavedScope.ScopeSource.FlaggedActivities:
                case SavedScope.ScopeSource.Assets:
                case SavedScope.ScopeSource.UserDrivenEvents:
                case SavedScope.ScopeSource.AllTeams:
                    var result = await Tools.AE.TryBuildPivotTableAsync(this.filter);
                    TempTableRef = result.Item1;
                    LastBuildError = result.Item2;
                    break;
                case SavedScope.ScopeSource.SavedSearch:
                        // Saved searches rerun the stored text on the server rather than using the
                        // filter.
                        TempTableRef = await Tools.AE.SearchActivitiesToTempTableAsync(Proj_or_Team_AE_id, savedScope.GetSavedScopeVisibleActivityStatesAsList(), savedScope.D);
                    break;
            }
            // Set even when a tree build returned an error; check LastBuildError.
            IsLoaded = true;

        }

        public async Task DropTempTable()
        {
            await Tools.AE.DropTempTableAsync(TempTableRef);
            TempTableRef = null;
        }




        /// <summary>If sso is null, this will do nothing; if not null it may decide NOT to drop the temp table because a previous existed and the InitAsync function attempted the same building. (see code for details) </summary>
        public virtual async Task RefreshTempTable(Contexts context)
        {
            // following on from above: have there been any changes?
            if (sso != null && sso.C == SavedReport.SpecialConditions.TeamBreakdown && sso.KeepTempTableWhenWeInit && TempTableRef != null && TempTableRef.Length > 0)
                return;

            if (TempTableRef != null)
            {
                await DropTempTable();
            }
            await BuildTheTempTable(context);

        }

        public void ApplyCustomFilter(PivotTreeFilter customFilter)
        {
            // Both the core and this subset must hold the same filter; core must not be null here.
            core.Filter = customFilter; // this sets the filter on the core, and also populates the vm filter
            this.filter = customFilter; // in case we were not in a PivotTree App section - define in the next section
            // Stores the visible states on system attribute 5 as a comma list, e.g. "1,2,7".
            savedScope.SystemAtts[5].DataRec.v = string.Join(",", customFilter.VisibleActivityStates);
            vm_Context?.ApplyCustomFilter(customFilter, new CachedImages());
        }

        public void ApplySelectedNodes(List<PivotNode_VM> selectedNodes, SavedScope selectionScope)
        {
            // Only an unsaved scope is swapped; replacing a stored one would make later saves edit
            // the wrong record.
            if (selectionScope != null && selectionScope.C == SavedScope.ScopeSource.PivotTree && savedScope.id <= 0)
            {
                savedScope = selectionScope; // NOTE: our InitAsync created an App format saved scope for the current app data, but now we will create <R> with this data
                // IMPORTANT We need NEW SavedScopes every time we want to show different data, if they are the same it will think we want to update (edit) what we just did.
            }
            // A fresh list so the caller's list isn't shared or later changed through this object.
            scopedNodes = new List<PivotNode_VM>();
            scopedNodes.AddRange(selectedNodes);
            IsWholeTreeOfCurrentApp = SavedScope_VM.IsWholeTree(scopedNodes);
            SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(core, scopedNodes, filter);
            vm_Context.ApplySelectedNodes(selectedNodes);
        }


        #region Creating a ActivitySubsetDefinition that represents the user's current PivotTree - if any.

        public static async Task<ActivitySubsetDefinition_VM> GetNewSubsetDefFromCurrentAppAsync(System.Windows.Threading.Dispatcher dispatcher, bool IfPivotTree_ReuseCurrentAppTree)
        {
            var scope = new SavedScope() { C = SavedScope.ScopeSource.PivotTree };
            var def = new ActivitySubsetDefinition_VM(scope);

            await def.InitAsync(dispatcher, IfPivotTree_ReuseCurrentAppTree);
            return def;
        }
        #endregion



        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.TempTableRef != null)
                    {
                        // Not awaited, because Dispose is synchronous; the drop runs on after
                        // disposal and its errors go unobserved.
                        DropTempTable();
                    }
                    this.savedScope = null;
                    this.core = null;
                    this.scopedNodes = null;
                    this.filter = null;
                }

                disposedValue = true;
            }
        }


        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }




    }
}
