using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.ViewModels.Pivot
{
    /// <summary>
    /// The option of showing who currently sits with each team on the tree, and the
    /// two loops its bucket chart rides on.
    /// </summary>
    public static class PivotTeamLevels
    {
        /// <summary>
        /// Replaces the tree levels from the scoped nodes' depth onward with the two team
        /// levels, and marks the scoped nodes to expect children.
        /// </summary>
        public static void UseTeamLevels(PivotCore_VM core, IReadOnlyList<PivotNode_VM> scopedNodes)
        {
            // Levels from the first scoped node's depth onward are cut off, and the two team
            // levels added, so that tree shape is lost.
            var atDepth = scopedNodes.Count > 0 ? scopedNodes[0].Level : 0;
            var levels = core.pt.Levels;
            if (levels.Count > atDepth)
                levels.RemoveRange(atDepth, levels.Count - atDepth);
            levels.Add(new PivotTreeLevel { B = PivotTreeLevel.Category.AE_AssignedTeam });
            levels.Add(new PivotTreeLevel { B = PivotTreeLevel.Category.AE_CurrentlySittingWith });
            foreach (var n in scopedNodes)
            {
                // Scoped nodes that were final must now expect team children, or LoadChildren
                // would return early.
                n.isFinalLevel = false;
                n.HasChildren = true;
            }
        }

        /// <summary>
        /// Loads the children of each scoped node and stamps its state counts, then does
        /// the same for each team node under it. Temp tables are held open while their
        /// results are read, and dropped afterwards.
        /// </summary>
        /// <param name="keepTeamValue">
        /// A team's raw attribute value. The matching team node is handed back with its
        /// temp table still open; the tables the other teams built are dropped. When null,
        /// every table is dropped.
        /// </param>
        /// <param name="throwIfBuildFailed">
        /// Called with each node after its children load; expected to throw when the load
        /// failed. Any table still held is dropped on the way out.
        /// </param>
        public static async Task<PivotNode_VM> LoadAsync(PivotCore_VM core,
                                                         IEnumerable<PivotNode_VM> scopedNodes,
                                                         List<int> visibleStates,
                                                         List<ActivityStateForAppScope> groupedStates,
                                                         string keepTeamValue,
                                                         object dispatcher,
                                                         System.Action<PivotNode_VM> throwIfBuildFailed)
        {
            PivotNode_VM kept = null;
            try
            {
                foreach (var n in scopedNodes)
                {
                    n.KeepTempTable = true;
                    try
                    {
                        await n.LoadChildren(core, dispatcher);
                        throwIfBuildFailed(n);
                        // Reads from the table the load kept open, before the finally block drops
                        // it.
                        await n.FetchStateCountsForNodeAndChildren(core, n.KeptTempTable, visibleStates, groupedStates);
                    }
                    finally
                    {
                        // The scoped node's table is dropped before its team nodes load, so each
                        // team builds its own.
                        await DropKeptAsync(core, n);
                    }
                    // Copied into a list so the children can be changed while the loop runs.
                    foreach (var t_node in n.Children.OfType<PivotNode_VM>().ToList())
                    {
                        var handedOver = false;
                        t_node.KeepTempTable = true;
                        try
                        {
                            await t_node.LoadChildren(core, dispatcher);
                            throwIfBuildFailed(t_node);
                            await t_node.FetchStateCountsForNodeAndChildren(core, t_node.KeptTempTable, visibleStates, groupedStates);
                            if (keepTeamValue != null && t_node.RawAttribValue == keepTeamValue)
                            {
                                // A second match replaces the first, whose table is dropped so
                                // only one stays open.
                                if (kept != null)
                                    await DropKeptAsync(core, kept);
                                kept = t_node;
                                handedOver = true;
                            }
                        }
                        finally
                        {
                            if (!handedOver)
                                await DropKeptAsync(core, t_node);
                        }
                    }
                }
            }
            catch
            {
                // A team node already handed over is not covered by its own finally block, so its
                // table is dropped here.
                if (kept != null)
                    await DropKeptAsync(core, kept);
                throw;
            }
            return kept;
        }

        // Clears the node's keep flag and drops the temp table it held, if any.
        static async Task DropKeptAsync(PivotCore_VM core, PivotNode_VM node)
        {
            var table = node.KeptTempTable;
            node.KeepTempTable = false;
            // Set to empty rather than null; both read as nothing to drop.
            node.KeptTempTable = "";
            if (!string.IsNullOrEmpty(table))
                await node.DropTempTable(core, table);
        }
    }
}
