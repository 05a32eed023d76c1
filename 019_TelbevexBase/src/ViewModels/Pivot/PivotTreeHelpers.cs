/*
 * Builds the filter text used to query pivot tree levels, and tracks which folder nodes are
 * expanded so they can be found again. BuildWhereClauseForLevel_v4 turns one level's settings plus
 * optional parent node values into a clause. The GetWhereFromLevelsOfParents methods call it once
 * per ancestor and join the clauses outermost-first with the " |l| " marker. ExpandedPaths records
 * the attribute-value paths of expanded folder nodes, and FindByPath follows such a path from a
 * root back to a node.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.ViewModels.Pivot
    {
    public static class PivotTreeHelpers
        {


        /// <summary>
        /// level_oneBased indexes core.pt.Levels from 1; a level of 0, a level above the count, or
        /// no levels yields an empty string. Without parent nodes the bare level filter is returned
        /// unparenthesized. With parent nodes it is wrapped in parentheses and narrowed by their
        /// values: a scopeless level whose B casts to 5, with one parent node, yields " ( Attrib_a
        /// = 5) AND Attrib_Value = '...' ", where the value comes from Helpers.ReturnSQLString.
        /// </summary>
        public static string BuildWhereClauseForLevel_v4(PivotCore_VM core, int level_oneBased, List<PivotNode_VM> parent_nodes = null)
            {


            if (core.pt.Levels == null || level_oneBased == 0 || core.pt.Levels.Count == 0 || level_oneBased > core.pt.Levels.Count)
                return "";

            PivotTreeLevel ptl = core.pt.Levels[level_oneBased - 1];
            if (ptl == null)
                return "";

            string t_Attrib_id = "";
            if (!ptl.HasScopes())
                {
                t_Attrib_id = $" Attrib_a = {(int)ptl.B}";
                // Single quotes in HierarchyDepths are doubled so the value stays inside its
                // quoted literal.
                if (ptl.HasHierarchyDepths())
                    if (!string.IsNullOrEmpty(ptl.HierarchyDepths))
                        t_Attrib_id += " and Attrib_id2 = '" + ptl.HierarchyDepths.Replace("'", "''") + "'";
                }
            else
                {
                // Each scope produces its own filter, and the filters are joined with the " |s| "
                // marker and wrapped in parentheses. One parameter uses equality, several use an
                // in list, and none adds no Attrib_id condition; Layer_id is added only for a
                // positive ScopeLayerId.
                var scopes = new List<string>();
                foreach (var psc in ptl.Scopes)
                    {
                    string this_scope = $" Attrib_a = {(int)ptl.B} ";

                    if (psc.Params != null && psc.Params.Count == 1)
                        this_scope += " and Attrib_id =" + psc.Params[0].ToString();
                    else if (psc.Params != null && psc.Params.Count > 1)
                        this_scope += " and Attrib_id in (" + string.Join(",", psc.Params) + ")";

                    if (ptl.HasHierarchyDepths() && !string.IsNullOrEmpty(ptl.HierarchyDepths))
                        this_scope += " and Attrib_id2 = '" + ptl.HierarchyDepths.Replace("'", "''") + "'";
                    if (psc.ScopeLayerId > 0)
                        this_scope += $" and Layer_id = {psc.ScopeLayerId}";

                    scopes.Add(this_scope);
                    }

                t_Attrib_id = " (" + string.Join(" |s| ", scopes) + ") ";
                }


            //If we don't have any parent nodes, then we're at the "top" level - so that's all we need....
            if (parent_nodes == null || parent_nodes.Count == 0)
                return t_Attrib_id;


            //otherwise - we're looking to narrow things down based on parent nodes

            List<string>? what_to_cat = new List<string>();
            var ruleset_ids = new List<string>();

            foreach (PivotNode_VM? pn in parent_nodes)
                {
                switch (ptl.B)
                    {
                    // Ruleset parents contribute their object ids to a Ruleset_id filter instead
                    // of an attribute value; other parents at this level fall back to their raw
                    // value.
                    case PivotTreeLevel.Category.AE_Ruleset:
                        if (pn.Obj?.A == ObjTypes.ActivityRuleset)
                            ruleset_ids.Add(pn.Obj.id.ToString());
                        else
                            what_to_cat.Add("'" + Helpers.ReturnSQLString(pn.RawAttribValue, true) + "'");
                        break;

                    // A status parent expands into every state in its group's scope, each added as
                    // a quoted value. The state comes from the object's id when that id is
                    // positive, otherwise from the description parsed as a number. An unparsable
                    // description or a null scope adds nothing.
                    case PivotTreeLevel.Category.AE_ActivityStatus:
                        if (pn.Obj != null && pn.Obj.id > 0)
                            {
                            var pivot_scope = core.GroupedActivityStates.GetScopeForState((ActivityInstance.State)pn.Obj.id);
                            foreach (var i in pivot_scope?.included_states ?? new List<int>())
                                what_to_cat.Add($" '{i}' ");
                            }
                        else //otherwise it was just the number part
                            {
                            if (Int32.TryParse(pn.Description, out int nDescription))
                                {
                                var pivot_scope = core.GroupedActivityStates.GetScopeForState((ActivityInstance.State)nDescription);
                                foreach (var include in pivot_scope?.included_states ?? new List<int>())
                                    what_to_cat.Add($" '{include}' ");
                                }
                            }
                        break;

                    default:
                        what_to_cat.Add("'" + Helpers.ReturnSQLString(pn.RawAttribValue, true) + "'");
                        break;
                    }
                }

            // One ruleset id uses equality and several use an in list; this is appended to the
            // level filter before it is parenthesized below.
            if (ruleset_ids.Count == 1)
                t_Attrib_id += $" and e1.Ruleset_id = {ruleset_ids[0]}";
            else if (ruleset_ids.Count > 1)
                t_Attrib_id += $" and e1.Ruleset_id in ({string.Join(",", ruleset_ids)})";



            // One collected value is matched with equality and several with an in list; with none,
            // only the parenthesized level filter is returned.
            if (what_to_cat.Count == 1)
                {
                string append_with_string = "AND Attrib_Value = " + what_to_cat[0];
                return $" ({t_Attrib_id}) {append_with_string} ";
                }
            else if (what_to_cat.Count > 0)
                {
                string append_with_string = string.Join(",", what_to_cat);
                return $" ({t_Attrib_id}) AND Attrib_Value in ( {append_with_string} )";
                }

            return " (" + t_Attrib_id + ") ";
            }




        /// <summary>
        /// Returns the where clause for a given Activities level, walking the chain of parents upwards; the outer levels come
        /// first - as the join expects those in-order.
        /// </summary>
        /// <param name="core"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static string GetWhereFromLevelsOfParents_ForActivities(PivotCore_VM core, PivotNode_VM parent)
            {

            // Only the parent itself narrows its own level. Recursing first and prefixing the
            // result puts the outermost level leftmost, so a level-3 node gives "L1 |l| L2 |l|
            // L3". Recursion stops at level 1 or at a node with no parent; the folders variant
            // below builds its clause the same way.
            string this_level_sql = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, parent.Level, new List<PivotNode_VM>() { parent });

            //if we have a grandparent nodes, recurse backwards!
            if (parent.ParentNode != null && parent.Level > 1)
                this_level_sql = PivotTreeHelpers.GetWhereFromLevelsOfParents_ForActivities(core, (PivotNode_VM)parent.ParentNode) + " |l| " + this_level_sql; //operator is *custom* - it's an "and"

            return this_level_sql;
            }


        public static string GetWhereFromLevelsOfParents_ForFolders(PivotCore_VM core, PivotNode_VM parent)
            {
            string this_level_sql = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, parent.Level, new List<PivotNode_VM>() { parent });

            //if we have a grandparent nodes, recurse backwards!
            if (parent.ParentNode != null && parent.Level > 1)
                this_level_sql = PivotTreeHelpers.GetWhereFromLevelsOfParents_ForFolders(core, (PivotNode_VM)parent.ParentNode) + " |l| " + this_level_sql; //operator is *custom* - it's an "and"

            return this_level_sql;
            }


        public static string GetWhereFromLevelsOfParents_ForPivotStateCounts(PivotCore_VM core, List<PivotNode_VM> nodes, bool recurseUpParents)
            {

            // nodes must be non-empty, because the level and ancestor chain come from nodes[0],
            // while all given nodes narrow that level together. Each ancestor above it contributes
            // only its own single node.
            string this_level_sql = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, nodes[0].Level, nodes);

            //if we have a grandparent nodes, recurse backwards!
            if (recurseUpParents && nodes[0].ParentNode != null)
                {
                // A level-1 node stops the recursion even if it has a parent; when
                // recurseUpParents is false, only this level is returned.
                if (nodes[0].Level == 1)
                    return this_level_sql;

                else
                    {
                    var gps = new List<PivotNode_VM>() { (PivotNode_VM)nodes[0].ParentNode };
                    this_level_sql = PivotTreeHelpers.GetWhereFromLevelsOfParents_ForPivotStateCounts(core, gps, recurseUpParents) + " |l| " + this_level_sql; //operator is *custom* - it's an "and"
                    }
                }

            return this_level_sql;
            }



        /// <summary>
        /// Returns the chain from the root down to pn, root first, by recursing to the root and
        /// appending on the way back; a root node returns a one-item list.
        /// </summary>
        public static async Task<List<PivotNode_VM>> GetParentHierarchy(PivotNode_VM pn)
            {
            if (pn.ParentNode == null) //is root, has no parent
                return new List<PivotNode_VM>() { pn };
            else
                {
                var p = await GetParentHierarchy((PivotNode_VM)pn.ParentNode);
                p.Add(pn);
                return p;
                }
            }








        /// <summary>
        /// Folder nodes carry an object that is not an activity result row; nodes without an object
        /// are not folders.
        /// </summary>
        private static bool IsFolder(PivotNode_VM node)
            {
            return node.Obj != null && node.Obj is not Telbevex.Base.DataResults.spPivot_Activities2_Row;
            }

        public static List<string[]> ExpandedPaths(PivotNode_VM root)
            {
            var paths = new List<string[]>();
            if (root != null)
                CollectExpanded(root, new List<string>(), paths);
            return paths;
            }

        /// <summary>
        /// trail is shared and mutated: each child's value is pushed before recursing and popped
        /// afterwards, while ToArray stores an independent copy per path. Collapsed or non-folder
        /// children are skipped along with their whole subtree, so an expanded A containing an
        /// expanded B gives [A] and [A,B].
        /// </summary>
        private static void CollectExpanded(PivotNode_VM node, List<string> trail, List<string[]> paths)
            {
            foreach (PivotNode_VM child in node.Children.OfType<PivotNode_VM>())
                {
                if (!child.IsExpanded || !IsFolder(child))
                    continue;

                trail.Add(child.RawAttribValue);
                paths.Add(trail.ToArray());
                CollectExpanded(child, trail, paths);
                trail.RemoveAt(trail.Count - 1);
                }
            }

        /// <summary>
        /// Matches each path value against folder children's RawAttribValue, taking the first
        /// match. Returns null as soon as a step has no match, and returns root itself for an empty
        /// path.
        /// </summary>
        public static PivotNode_VM? FindByPath(PivotNode_VM root, string[] path)
            {
            PivotNode_VM current = root;
            foreach (string value in path)
                {
                current = current.Children.OfType<PivotNode_VM>().FirstOrDefault(c => IsFolder(c) && c.RawAttribValue == value);
                if (current == null)
                    return null;
                }
            return current;
            }
        }
}
