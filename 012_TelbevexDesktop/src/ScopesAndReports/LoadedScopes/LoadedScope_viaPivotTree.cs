/*
 * Loads a saved scope that came from a pivot tree. Prep finds the tree linked to the scope, builds
 * a pivot core for it and rebuilds the selected nodes from two stored attributes, falling back to
 * the tree root. The dashboard subclass then builds the temp table and makes sure the parent node
 * picked by SavedScopeChanges has its children. It fetches state counts against that temp table
 * and summarises them into scoped_StateCounts.
 */
using System.Windows.Threading;
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;

namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    public class LoadedScope_viaPivotTree : LoadedScopeBase_VM
    {
        /// <summary>
        /// True once Prep has assigned core.
        /// </summary>
        public bool IsPivotTreeEnabled { get => core == null ? false : true; }

        public PivotCore_VM core { get; set; }
        private bool exists_in_db { get; set; }
        public List<PivotNode_VM> scopedNodes { get; set; }
        public List<ActivityStateForAppScope> scoped_StateCounts { get; protected set; }

        public LoadedScope_viaPivotTree(Contexts destinationContext, SavedScope exists_in_db_ss) : base(destinationContext, exists_in_db_ss) { exists_in_db = true; }
        public override async Task Prep(Dispatcher dispatcher)
        {
            await base.Prep(dispatcher);
            // Looks up parents of this scope through the PivotTree_SavedScope relation. Only the
            // first match is used, and finding none throws.
            var _items = await Tools.AE.GetRelParentMatchesAsync(new List<int> { savedScope.id }, (int)Telbevex.Base.Rel.RelTypes.PivotTree_SavedScope);
            if (_items == null || _items.Count == 0) throw new Exception("Error loading bucket of activities, unable to determine source pivot tree.");

            var _tree1 = _items.FirstOrDefault();
            var _pivotTree = (Telbevex.Base.Objects.PivotTree.PivotTree)(object)_tree1.o1;

            var _core = await App.CurrentScopeContainer.GetNewPivotTreeCore(_pivotTree, false, false, false);
            core = _core;
            var _headNodeVM = (PivotNodeWPF_VM)(object)_core.TreeRoot_DataNode;
            // The records at indexes 9 and 10 hold the two strings Deserialise uses to locate the
            // scoped nodes under the root.
            var l1att = savedScope.SystemAtts[9].DataRec.vString();
            var l2att = savedScope.SystemAtts[10].DataRec.vString();
            scopedNodes = PivotNode_VM.Deserialise(_core, _headNodeVM, l1att, l2att);
            // When no nodes are decoded, the root becomes the single scoped node, so later code
            // always has at least one.
            if (scopedNodes.Count == 0)
            {
                scopedNodes.Add((PivotNode_VM)(object)_core.TreeRoot_DataNode);
            }

            // filter is still the one base.Prep built from the saved scope.
            await PrepFinish(dispatcher);
        }

        public override async Task BuildTheTempTable()
        {
            TempTableRef = await Tools.AE.BuildPivotTableAsync(filter);
            IsLoaded = true;
        }
    }

    public class LoadedScope_viaPivotTree_forMainDashboard : LoadedScope_viaPivotTree
    {
        public LoadedScope_viaPivotTree_forMainDashboard(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss) { }

        public override async Task ContextSpecificLoading(Dispatcher dispatcher)
        {
            // Runs first because the state-count fetch below reads TempTableRef.
            await BuildTheTempTable();

            Telbevex.Desktop.GeneralContext.pipeAENew?.WriteToLog("Getting parent node from core/scoped nodes.");
            var parentNode = SavedScopeChanges.GetParentNode(core, scopedNodes);
            // Children are loaded only when missing, so the counts below cover every child of the
            // parent.
            if (!parentNode.ChildrenLoaded)
            {
                Telbevex.Desktop.GeneralContext.pipeAENew?.WriteToLog("Parent node does not have children loaded, they will now be loaded.");
                await parentNode.LoadChildren(core, dispatcher);
            }

            Telbevex.Desktop.GeneralContext.pipeAENew?.WriteToLog($"Parent node '{parentNode.Description}' has {parentNode.Children.Count} children, now LoadStateCountsForNodeAndChildren");
            await parentNode.FetchStateCountsForNodeAndChildren(core, TempTableRef, filter.VisibleActivityStates, App.CurrentScopeContainer.GroupedActivityStates);

            // Summarises the counts now held on parentNode for just the scoped nodes, grouped by
            // the container's activity-state groups.
            var _stateCount = await PivotNode_VM.GetStateCountSummaryForScopedNodes(parentNode, scopedNodes, App.CurrentScopeContainer.GroupedActivityStates);
            scoped_StateCounts = _stateCount;
        }
    }
}
