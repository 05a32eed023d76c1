/*
 * Scope loader for the teams dashboard that reshapes the shared pivot tree around the first scoped
 * node. Levels from that node's depth downward are removed unless it is a final-level node. When
 * the selection is one or more nodes, assigned-team and activity-status levels are appended, so
 * the tree groups by team and then by status.
 */
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    public class LoadedScope_viaPivotTree_forTeamsDashboard : LoadedScope_viaPivotTree
    {
        public LoadedScope_viaPivotTree_forTeamsDashboard(LoadedScopeBase_VM.Contexts destinationContext, Base.Objects.PivotTree.SavedScope ss) : base(destinationContext, ss)
        {
        }

        public async override Task ContextSpecificLoading(Dispatcher dispatcher)
        {
            // Only the first scoped node sets the cut depth; this indexing requires at least one
            // scoped node.
            var selectedNode = (PivotNodeWPF_VM)scopedNodes[0];

            // RemoveRange keeps levels above the node's depth; e.g. node Level 2 in a 5-level tree
            // removes 3 levels and leaves levels 0 and 1.
            if (!selectedNode.isFinalLevel)
            {
                // Remove these levels, if °not° at the Rq/Lt level
                core.pt.Levels.RemoveRange(selectedNode.Level, core.pt.Levels.Count - selectedNode.Level);
            }

            PivotSelection selection = new PivotSelection(core, scopedNodes);

            // Add this to the end of the Pivot Tree
            if (selection.selectionType == PivotSelection.SelectionType.SingleNode || selection.selectionType == PivotSelection.SelectionType.MultipleNodes)
            {
                // Order matters: team is added before status, so status nests under team.
                core.pt.Levels.Add(new Base.Objects.PivotTree.PivotTreeLevel() { B = Base.Objects.PivotTree.PivotTreeLevel.Category.AE_AssignedTeam });
                core.pt.Levels.Add(new Base.Objects.PivotTree.PivotTreeLevel() { B = Base.Objects.PivotTree.PivotTreeLevel.Category.AE_ActivityStatus });
                var selectedRecords = Desktop.MainInterface.CurrentContext.HelperClasses.GetScopedToNodesStringArray(scopedNodes);
            }
        }
    }
}
