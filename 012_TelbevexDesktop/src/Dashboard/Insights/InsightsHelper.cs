using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Base.ViewModels.Pivot;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Dashboard.Insights
{
    public class InsightsHelper
    {
        public PivotCore_VM core { get; private set; }
        public string ParentWhere { get; private set; }
        public string TempTableRef { get; private set; }
        public string GroupBy { get; private set; }
        public List<PivotNode_VM> scoped_pns { get; private set; }

        public List<ActivityStateForAppScope> scoped_StateCounts { get; private set; }   // includes all child nodes and all groups

        public InsightsHelper()
        {
        }
        public async Task Init_ForCurrentAppContext(bool buildNewTempTable)
        {
            // (re) initializes the insights helper for the current app context.

            // reset overriden objects, just in case we're leaving from a special case previously
            PivotNode_VM parentNode = null;

            //  our tasks here are to build the insights temp table:
            if (App.CurrentScopeContainer == null)
                return;

            // A non-null reference is cleared to "" even when buildNewTempTable is false, so the
            // old table is not dropped in that case; DropTheTempTable only sets it to null after
            // dropping.
            if (this.TempTableRef is not null)
            {
                if( buildNewTempTable)  
                    await this.DropTheTempTable();
                TempTableRef = "";
            }
            core = App.CurrentScopeContainer.CurrentPivotCore;
            if (core is null)
                throw new System.ArgumentNullException("core");
            this.scoped_pns = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes;
            if (this.scoped_pns == null)
                this.scoped_pns = new List<PivotNode_VM>();
            // With no selection the tree root becomes both the single scoped node and the parent,
            // so the WHERE clause and the counts cover the whole tree.
            if (this.scoped_pns.Count == 0)
            {
                parentNode = (PivotNode_VM)core.TreeRoot_DataNode;
                this.scoped_pns.Add(parentNode);
            }
            else if (parentNode == null && this.scoped_pns.Count == 1)
                parentNode = this.scoped_pns[0];
            else if (parentNode == null && this.scoped_pns.Count > 1)
                parentNode = (PivotNode_VM)this.scoped_pns[0].ParentNode;

            // get the parentWhere (WHERE clause parent, the selected NODE(s)) by analyzing the selections
            var parentWhere_and_GroupBy = new PivotSelection(core, this.scoped_pns).GetParentWhere_and_GroupBy();

            this.ParentWhere = parentWhere_and_GroupBy.Item1;
            this.GroupBy = parentWhere_and_GroupBy.Item2;
            // Both branches rebuild the temp table, so a new table reference is produced whatever
            // buildNewTempTable says.
            if (buildNewTempTable)
            {
                await BuildTheTempTable();
            }
            else
            {
                await this.BuildTheTempTable();
            }

            // let's load all the kids before starting the summary, if necessary

            if (parentNode is not null && !parentNode.ChildrenLoaded)
                await parentNode.LoadChildren(null, null);

            // let's load the activity state summary object (graphing counts by pivot attribute)
            await LoadStateCountsForNodeAndChildren(core, this.TempTableRef, (PivotNodeWPF_VM)parentNode);

            // Counts are loaded twice: per node and child into the temp table objects above, then
            // summarised across the scoped nodes for the dashboard.
            List<ActivityStateForAppScope> activityStateSummary = await InsightsHelper.GetStateCountSummaryForScopedNodes(parentNode, scoped_pns);
            this.scoped_StateCounts = activityStateSummary;
            return;
        }

        /// <summary>
        /// Unlike Init_ForCurrentAppContext, this works on a clone of core.Filter, so the app's
        /// current filter is left unchanged by the export.
        /// </summary>
        public async Task Init_ForSpreadsheetExport_WillDropTempTable(System.Windows.Threading.Dispatcher dispatcher, PivotCore_VM core, PivotNode_VM node)
        {
            // let's set up the critical pieces for a spreadsheet export
            // this requires the tempTable, the parentNode and node.  That's it.
            //  These are locked in at the start of the export.

            // the rest of these critical bits we'll lift from their other sources since context is not changing
            this.core = core;
            if (core == null)
                return;

            PivotNodeWPF_VM scoped_pn;

            if (node is null)
                scoped_pn = (PivotNodeWPF_VM)core.TreeRoot_DataNode;
            else
                scoped_pn = (PivotNodeWPF_VM)node;

            // The list is cleared and refilled, so an export always scopes to exactly one node:
            // the given node or, when node is null, the tree root.
            if (this.scoped_pns == null)
                this.scoped_pns = new List<PivotNode_VM>();
            this.scoped_pns.Clear();
            this.scoped_pns.Add(scoped_pn);

            // create a temp table and populate it with all the activities for this node
            PivotTreeFilter tempFilter = core.Filter.Clone();

            // get the parentWhere (WHERE clause parent, the selected NODE(s)) by analyzing the selections
            var parentWhere_and_GroupBy = new PivotSelection(core, this.scoped_pns).GetParentWhere_and_GroupBy();

            this.ParentWhere = parentWhere_and_GroupBy.Item1;
            this.GroupBy = parentWhere_and_GroupBy.Item2;
            tempFilter.group_results_on_attribute = this.GroupBy;
            tempFilter.parentWhere = this.ParentWhere;

            // the temp table for the spreadsheets has some extra fields (state and version)
            tempFilter.includeAttValue = 1;
            tempFilter.includeRulesetInfo = 1;

            this.TempTableRef = await Tools.AE.BuildPivotTableAsync(tempFilter);

            // Handing the reference to core lets later export steps reuse this table instead of
            // building another.
            core.PrePopulatedTempTableRef = this.TempTableRef;



            // let's load all the kids before start the summary, if necessary
            if (scoped_pn != null && !scoped_pn.ChildrenLoaded)
                await scoped_pn.LoadChildren(this.core, dispatcher);

            //  kind of stupid, but we need tho force this collection to simply count the number of nodes!
            if (scoped_pn.Children != null)
            {
                // Reading Count forces the children collection to be enumerated before the counts
                // are loaded; the value itself is not used.
                int i = scoped_pn.Children.Count;
            }

            // let's load the activity state summary object (graphing counts by pivot attribute)
            this.scoped_StateCounts = await LoadStateCountsForNodeAndChildren(this.core, this.TempTableRef, scoped_pn);
        }

        /// <summary>
        /// This writes ParentWhere, GroupBy and the include flags straight into the app's shared
        /// CurrentPivotTreeFilter, so other users of that filter see these values afterwards.
        /// </summary>
        private async Task BuildTheTempTable()
        {
            // get the parentWhere (WHERE clause parent, the selected NODE(s)) by analyzing the selections
            var parentWhere_and_GroupBy = new PivotSelection(core, this.scoped_pns).GetParentWhere_and_GroupBy();

            this.ParentWhere = parentWhere_and_GroupBy.Item1;
            this.GroupBy = parentWhere_and_GroupBy.Item2;
            App.CurrentScopeContainer.CurrentPivotTreeFilter.group_results_on_attribute = this.GroupBy;
            App.CurrentScopeContainer.CurrentPivotTreeFilter.parentWhere = this.ParentWhere;
            App.CurrentScopeContainer.CurrentPivotTreeFilter.includeAttValue = 1;
            App.CurrentScopeContainer.CurrentPivotTreeFilter.includeRulesetInfo = 1;

            TempTableRef = await Tools.AE.BuildPivotTableAsync(App.CurrentScopeContainer.CurrentPivotTreeFilter);
        }
        /// <summary>
        /// Calling this again after a drop does nothing, because the reference is null by then.
        /// </summary>
        public async Task DropTheTempTable()
        {
            if (this.TempTableRef == null)
                return;
            await Tools.AE.DropTempTableAsync(TempTableRef);
            this.TempTableRef = null;

            return;
        }
        #region Load State Counts 
        public static async Task<List<ActivityStateForAppScope>> LoadStateCountsForNodeAndChildren(PivotCore_VM core, string tempTable, PivotNodeWPF_VM node)
        {
            return await node.FetchStateCountsForNodeAndChildren(core, tempTable, core.Filter.VisibleActivityStates, App.CurrentScopeContainer.GroupedActivityStates);
        }
        public static async Task<List<ActivityStateForAppScope>> GetStateCountSummaryForScopedNodes(PivotNode_VM parent_node, List<PivotNode_VM> scoped_nodes)
        {
            // vs. the static call in Base, this is simpler because it uses the App context objects (scopeContainer with the variables we need)
            return await PivotNode_VM.GetStateCountSummaryForScopedNodes(parent_node, scoped_nodes, App.CurrentScopeContainer.GroupedActivityStates);
        }
        #endregion
    }
}
