/*
 * Turns a selection of pivot tree nodes into the two query strings used for state counts: a filter
 * built from the nodes' parent levels, and the tree level to group results on. The constructor
 * picks one of three cases and fixes both strings; GetParentWhere_and_GroupBy hands them back as a
 * pair.
 */
using System;
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Pivot
{
    public class PivotSelection
    {
        public enum SelectionType
        {
            NullOrRootNode = 1,
            SingleNode = 2,
            MultipleNodes = 3
        }

        public bool isLastLevel { get; }
        public List<PivotNode_VM> nodes { get; }
        public string previous_parents_where { get; }
        public string group_results_on_attribute { get; } = "";
        public PivotSelection.SelectionType selectionType { get; }

        public PivotSelection(PivotCore_VM core, List<PivotNode_VM> nodes)
        {
            this.nodes = nodes;
            // Only the first node's level is checked, so a level-0 first node makes the whole
            // selection count as root, and both strings become the level-1 clause.
            if (nodes == null || nodes.Count == 0 || nodes[0].Level == 0)
            {
                selectionType = PivotSelection.SelectionType.NullOrRootNode;
                previous_parents_where = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, 1);
                group_results_on_attribute = previous_parents_where;
                return;
            }
            previous_parents_where = PivotTreeHelpers.GetWhereFromLevelsOfParents_ForPivotStateCounts(core, nodes, true);
            if (nodes.Count == 1)
            {
                selectionType = SelectionType.SingleNode;
                // A single node groups on the level below it; for example, a level-2 node groups
                // by level 3.
                group_results_on_attribute = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, nodes[0].Level + 1);
            }
            else
            {
                selectionType = SelectionType.MultipleNodes;
                // Several nodes group on the first node's own level, not the next one.
                group_results_on_attribute = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, nodes[0].Level);
            }
        }

        public Tuple<string, string> GetParentWhere_and_GroupBy()
        {
            return new Tuple<string, string>(previous_parents_where, group_results_on_attribute);
        }
    }
}
