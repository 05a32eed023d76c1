using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.DataResults;

namespace Telbevex.Base.ViewModels.Pivot
{
    public abstract class PivotNode_VM : GenericNode_VM, IPivotLoading
    {
        /// <summary>
        /// Constant false, so any code guarded by it is compiled but never runs.
        /// </summary>
        const bool IsDebugging = false;
        [JsonIgnore]
        public PivotCore_VM Core { get; set; }  //20260617

        //string deserialisation.
        public const string NodeDelim = "!|!|!";
        /// <summary>
        /// Neither delimiter may appear inside RawAttribValue, or Serialise output will not split
        /// back into the same fields.
        /// </summary>
        public const string ValsDelim = ",.,.,";

        //these are the class variables
        public int Level { get; set; }  //0, 1, 2, ...
        public bool isFinalLevel { get; set; }
        public string RawAttribValue { get; set; } //eg.  Instrument 1 ->  "instrument_id0001"

        string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        // Secondary text shown alongside Description.
        string _SubDescription;
        public string SubDescription
        {
            get { return _SubDescription; }
            set
            {
                _SubDescription = value;
                RaisePropertyChanged(nameof(SubDescription));
            }
        }

        string _NoValueHint;
        public string NoValueHint
        {
            get { return _NoValueHint; }
            set
            {
                _NoValueHint = value;
                RaisePropertyChanged(nameof(NoValueHint));
            }
        }

        /// <summary>
        /// Gives serialisation a typed child list and skips any child that is not a PivotNode_VM.
        /// </summary>
        public List<PivotNode_VM> ChildrenForJson
        {
            get
            {
                if (Children == null)
                    return null;

                var newList = new List<PivotNode_VM>();
                foreach (var c in Children)
                {
                    if (c != null && c is PivotNode_VM)
                        newList.Add((PivotNode_VM)c);
                }
                return newList;
            }
            set
            {
                // The list is built from Children on each read, so assigning it has nothing to
                // store and throws.
                throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Index 0 holds state 1; LoadStateCounts_FromDataRow fills states 1 to 18 in order.
        /// </summary>
        public List<int> StateCount { get; set; } = new List<int>(); //activities: count of the number of activities at each state (starting from 0=New)
        //folders: count of the number of activities in each state (starting from 0=New)
        public bool RestrictToJustThisUser { get; set; }
        public List<ActivityStateForAppScope> StateSummary { get; set; }

        protected PivotNode_VM()
        {

        }

        public abstract Task<string> BuildTable(PivotCore_VM core);

        public abstract Task DropTempTable(PivotCore_VM core, string tempTableRef);

        public abstract Task<List<spPivot_Activities2_Row>> FetchChildren_Activities(PivotCore_VM core, string tempTableRef, int maxResults);

        public abstract Task<List<spPivot_Folders2_Row>> FetchChildren_Folders(PivotCore_VM core, string tempTableRef, int level, int isFinalLevel, int sortOnPivotTree);

        public abstract Task<List<ActivityStateForAppScope>> FetchStateCountsForNodeAndChildren(PivotCore_VM core, string tempTable, List<int> visibleActivityStates, List<ActivityStateForAppScope> groupedActivityStates);

        public abstract Task RestrictTableToJustUserAssigned(PivotCore_VM core, string tempTableRef, int user_id);

        [JsonIgnore]
        public bool KeepTempTable { get; set; }
        // The temp table a KeepTempTable load left holding this node's results;
        // it is kept for the caller to use and drop.
        [JsonIgnore]
        public string KeptTempTable { get; set; }

        Obj _Obj;
        public Obj Obj
        {
            get { return _Obj; }
            set { _Obj = value; }
        }

        public virtual async Task InitFromObj(PivotCore_VM core, Obj o)
        {
            Core = core;
            Obj = o;

            // Set before the null check so that a node built from no row still reads as "(no
            // value)".
            Description = "(no value)";
            SubDescription = "";
            if (o == null)
                return;

            Description = o.D; //eg.  Decon

            if (o is spPivot_Folders2_Row)
            {
                spPivot_Folders2_Row p = (spPivot_Folders2_Row)o;
                isFinalLevel = p.isFinalLevel;
                Level = p.Level;
                RawAttribValue = p.D;
            }
            else if (o is spPivot_Activities2_Row)
            {
                // An activity row counts as one activity, so its count list holds a single entry.
                StateCount.Add(1);
            }

            //why split them here, IF it's an activity, base the node on Activities2 results.
            //if it's a folder, base the node based on Folders2 results. 
        }

        // this is where pivot voes down to the database, it performs the queries, builds the nodes and then loads the childrent.
        public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            // The core is disabled while loading; the restore at the end is in a finally block,
            // so an exception after this point does not leave it disabled.
            if (!HasChildren) return; //a final node will never have children
            var wasEnabled = core.IsEnabled;
            core.IsEnabled = false;
            try
            {

            var child_rows = await FetchChildrenAsync((PivotCore_VM)core);
            // Existing children, including the expansion placeholder, are cleared before the
            // fetched rows are added.
            await this.ResetChildren(core, dispatcher, addLoadingNodeIfItHadChildren: false);
            if (child_rows != null)
            {
                foreach (var child_row in child_rows)
                {
                    PivotNode_VM child = (PivotNode_VM)NewChildNode(core);
                    if (!isFinalLevel)
                    {
                        child.HasChildren = true;
                        // The placeholder only makes the node expandable; LoadChildren clears it
                        // when the node is expanded.
                        await child.AddChild(dispatcher, NewChildNode(core)); //add a dummy child just to give it an expansion twist (but, this gets cleared if/when expanded).
                    }
                    // Runs after HasChildren and the placeholder are set, so InitFromObj can still
                    // overwrite isFinalLevel from a folder row.
                    await child.InitFromObj((PivotCore_VM)core, child_row);

                    await AddChild(dispatcher, child);
                }
            }

            // Recurses depth-first through every level, so each non-final level runs its own fetch
            // and temp table.
            if (core.LoadAllChildren)
            {
                foreach (PivotNode_VM child in Children)
                {
                    if (child.HasChildren)
                        await child.LoadChildren(core, dispatcher);
                }
            }

            ChildrenLoaded = true;
            }
            finally
            {
                core.IsEnabled = wasEnabled;
            }
        }
        public async Task<List<Obj>> FetchChildrenAsync(PivotCore_VM core)
        {
            var objResults = new List<Obj>();

            if (isFinalLevel)
            {
                objResults.AddRange(await FetchChildren_ActivitiesAsync(core));
            }
            else
            {
                objResults.AddRange(await FetchChildren_FoldersAsync(core));
            }
            return objResults;
        }

        public async Task<List<spPivot_Activities2_Row>> FetchChildren_ActivitiesAsync(PivotCore_VM core)
        {
            // These Filter fields live on the shared core and are overwritten on every fetch, so
            // loads on one core must not overlap.
            core.Filter.parentWhere = PivotTreeHelpers.GetWhereFromLevelsOfParents_ForActivities(core, this);
            core.Filter.group_results_on_attribute = "";
            core.Filter.includeAttValue = 0;
            core.Filter.includeRulesetInfo = 1; //base activity

            var tempTableRef = await BuildTableForThisLoad(core);
            var results = await FetchChildren_Activities(core, tempTableRef, core.maxNodeResults);
            // With KeepTempTable the table stays open for the caller, who must drop it; the next
            // load on this node drops it otherwise.
            if (KeepTempTable)
            {
                KeptTempTable = tempTableRef;
            }
            else
                await DropTempTable(core, tempTableRef);
            return results;
        }

        public async Task<List<spPivot_Folders2_Row>> FetchChildren_FoldersAsync(PivotCore_VM core)
        {
            int nextLevel = Level + 1;
            // This local hides the property of the same name and describes the next level, not
            // this node.
            int isFinalLevel = 0;
            // One past the last defined level means the children are final and will list
            // activities.
            if (nextLevel >= core.pt.Levels.Count)
                isFinalLevel = 1;

            var group_by = PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, nextLevel);
            //  01/03/2025 - downstream activities from here still contain parents in the where clause
            var parentWhere = Level == 0
                ? group_by  //level 0 so would be same as first use, but safer this way.
                : PivotTreeHelpers.GetWhereFromLevelsOfParents_ForFolders(core, this);

            int isSpecialRulesetFilter = 0;
            int sortOnPivotTree = 0;

            // Check the last tree level (either AE_Ruleset or AE_Date) and change same parameters to control sorting etc.
            if (core.pt.Levels.Count == 0)
                //  Something has gone very wrong - just return
                return new List<spPivot_Folders2_Row>();

            // Indexed by this node's Level, so it throws if Level is not below the level count;
            // only an empty level list is checked first.
            PivotTreeLevel ptLevel = core.pt.Levels[this.Level];
            if (ptLevel != null && ptLevel.HierarchyDepths != null)
            {
                if (ptLevel.B == PivotTreeLevel.Category.AE_Ruleset && ptLevel.HierarchyDepths == "-3")
                {
                    isSpecialRulesetFilter = 1;
                    sortOnPivotTree = 1;
                }
                else if (ptLevel.B == PivotTreeLevel.Category.AE_Ruleset)  //sort them by Pivot Tree Hierarchy
                    sortOnPivotTree = 1;
                else if (ptLevel.B == PivotTreeLevel.Category.AE_Date)
                    sortOnPivotTree = 1;
            }
            core.Filter.parentWhere = parentWhere;
            core.Filter.group_results_on_attribute = group_by;
            core.Filter.includeAttValue = 1;
            core.Filter.includeRulesetInfo = isSpecialRulesetFilter;

            var tempTableRef = await BuildTableForThisLoad(core);
            var results = await FetchChildren_Folders(core, tempTableRef, nextLevel, isFinalLevel, sortOnPivotTree);
            if (KeepTempTable)
            {
                KeptTempTable = tempTableRef;
            }
            else
                await DropTempTable(core, tempTableRef);
            //dropping temp table should happen when we're done with it. (results have alredy been scraped into list above).
            return results;
        }

        // Builds this load's temp table, first dropping any table a previous
        // KeepTempTable load left on this node.
        async Task<string> BuildTableForThisLoad(PivotCore_VM core)
        {
            // The field is cleared before the drop, so a failed drop does not leave the name on
            // the node to be dropped a second time.
            var superseded = KeptTempTable;
            KeptTempTable = null;
            if (!string.IsNullOrEmpty(superseded))
                await DropTempTable(core, superseded);
            // A missing tree is sent as id 0.
            core.Filter.PivotTreeId = core.pt?.id ?? 0;
            return await BuildTable(core);
        }

        public string Serialise(bool includeParent)
        {
            //want a function that can return itself, and all parent objects, in a long string of:
            //Level ValsDelim isFinalLevel ValsDelim RawAttribeValue
            //where the Parents string is prefixed with the parent string and the nodeDelim 
            var myVals = $"{Level}{ValsDelim}{isFinalLevel}{ValsDelim}{RawAttribValue}";
            // Ancestors come first, joined with NodeDelim, so the string reads root to leaf; e.g.
            // "0,.,.,False,.,.,A!|!|!1,.,.,True,.,.,B".
            if (includeParent && ParentNode != null)
            {
                myVals = $"{((PivotNode_VM)ParentNode).Serialise(true)}{NodeDelim}{myVals}";
            }
            return myVals;
        }
        public static PivotNode_VM Deserialise(PivotCore_VM core, PivotNode_VM parent, string s)
        {
            var n = (PivotNode_VM)parent.NewChildNode(core);
            string[] vals = s.Split(new string[] { ValsDelim }, StringSplitOptions.None);

            // A bad level falls back to 0, but a bad flag throws in bool.Parse, and fewer than
            // three fields throws on the index.
            n.Level = int.TryParse(vals[0], out int val) ? val : 0;
            // Expects "True" or "False" as written by the interpolated bool in Serialise.
            n.isFinalLevel = bool.Parse(vals[1]);
            n.RawAttribValue = vals[2];
            n.Description = vals[2];
            n.HasChildren = !n.isFinalLevel;

            return n;
        }
        public static List<PivotNode_VM> Deserialise(PivotCore_VM core, PivotNode_VM parent, string parent_string, string sibling_string)
        {
            PivotNode_VM first_parent = null;
            PivotNode_VM last_parent = null;

            string[] p_vals = parent_string.Split(new string[] { NodeDelim }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < p_vals.Length; i++)
            {
                if (first_parent == null)
                {
                    // Parents are read leaf first, so first_parent is the deepest and each next
                    // one becomes the parent of the last.
                    first_parent = PivotNode_VM.Deserialise(core, parent, p_vals[p_vals.Length - 1 - i]);
                    last_parent = first_parent;
                }
                else
                {
                    last_parent.ParentNode = PivotNode_VM.Deserialise(core, parent, p_vals[p_vals.Length - 1 - i]);
                    last_parent = (PivotNode_VM)last_parent.ParentNode;
                }
                last_parent.Core = core;
            }

            string[] s_vals = sibling_string.Split(new string[] { NodeDelim }, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<PivotNode_VM>();
            foreach (var sv in s_vals)
            {
                PivotNode_VM sib = PivotNode_VM.Deserialise(core, parent, sv);
                // Every sibling hangs from the deepest restored parent, which is null when
                // parent_string is empty.
                sib.ParentNode = first_parent;
                sib.Core = core;
                result.Add(sib);
            }
            return result;
        }



        public static List<ActivityStateForAppScope> GetGroupedStateCounts(List<int> stateCounts, List<ActivityStateForAppScope> groupedActivityStates)
        {
            List<ActivityStateForAppScope> list = new List<ActivityStateForAppScope>();
            for (int s = 0; s < stateCounts.Count; s++)
            {
                int count = stateCounts[s];
                if (count > 0)
                {

                    bool foundInExisting = false;
                    foreach (ActivityStateForAppScope p in list)
                    {
                        // Position s holds state s + 1, so membership is tested against the
                        // 1-based state.
                        if (p.included_states.Contains(s + 1))
                        {
                            p.itemCount += count;
                            foundInExisting = true;
                            break;
                        }
                    }
                    if (!foundInExisting)
                    {
                        foreach (var groupedState in groupedActivityStates)
                        {
                            if (groupedState.included_states.Contains(s + 1))
                            {
                                // A copy of the bucket is made so that adding counts never changes
                                // the shared groupedActivityStates entry; a state in no bucket is
                                // left out.
                                list.Add(new ActivityStateForAppScope(groupedState) { itemCount = count });
                                break;
                            }
                        }
                    }
                }
            }
            // Returned in the dashboard's own order (see PivotDashboardOrder).
            return PivotDashboardOrder.ByBucketIndex(list);
        }

        //this is now the one to use, takes filter selection into account - but had to create a brand new surface area because existing ones causedd infinite loops (maybe getting rid of recursion in the LoadChildren function would help).
        public static async Task<List<ActivityStateForAppScope>> GetStateCountSummaryForScopedNodes(PivotNode_VM parent_node, List<PivotNode_VM> scoped_nodes, List<ActivityStateForAppScope> groupedActivityStates)
        {
            if (parent_node == null || scoped_nodes == null || scoped_nodes.Count == 0)
                return null;

            List<ActivityStateForAppScope> combinedGroupedCounts = null;
            // Set when the parent itself is among the scoped nodes, in which case all of its
            // children are counted.
            var parentWereGrandParents = scoped_nodes.FirstOrDefault(q => q.RawAttribValue == parent_node.RawAttribValue);
            PivotNode_VM scopedChild = null;

            //if the state count list only has one node, and it's the parent node we're checking, 
            if (scoped_nodes.Count == 1 && scoped_nodes[0] == parent_node)
                return GetGroupedStateCounts(parent_node.StateCount, groupedActivityStates);

            foreach (PivotNode_VM node in parent_node.Children)
            {
                if (parentWereGrandParents == null)
                    scopedChild = scoped_nodes.FirstOrDefault(q => q.Description == node.Description);

                if (node.StateCount.Count > 0 && scopedChild != null)
                    scopedChild.StateCount = node.StateCount;

                if (parentWereGrandParents != null || scopedChild != null)
                {
                    var grouped_counts = GetGroupedStateCounts(node.StateCount, groupedActivityStates);
                    if (combinedGroupedCounts == null)
                        combinedGroupedCounts = grouped_counts;
                    else
                    {
                        bool foundExisting = false;
                        foreach (ActivityStateForAppScope gc in grouped_counts)
                        {
                            for (int i = 0; i < combinedGroupedCounts.Count; i++)
                            {
                                var existing = combinedGroupedCounts[i];
                                // Buckets are merged by index, so two buckets sharing an index are
                                // summed together.
                                if (gc.index == existing.index)
                                {
                                    existing.itemCount += gc.itemCount;
                                    foundExisting = true;
                                    break;
                                }
                                if (foundExisting)
                                    break;
                            }
                            if (!foundExisting)
                                combinedGroupedCounts.Add(gc);
                            foundExisting = false;
                        }
                    }
                }
            }
            return combinedGroupedCounts == null
                ? null
                // Dashboard order before it reaches the nodes and the chart.
                : PivotDashboardOrder.ByBucketIndex(combinedGroupedCounts);
        }

        /// <summary>Converts the spPivot_GetStateCounts_Row results of a GetStateCounts call into this node's state counts, and those of its children.</summary>
        public void LoadStateCounts(List<spPivot_GetStateCounts_Row> rows)
        {
            // Cleared first, so empty or null rows leave the node with no counts; a non-final
            // parent is rebuilt by adding up its children.
            StateCount = new List<int>();

            if (rows == null || rows.Count == 0)
                return;

            if (isFinalLevel)
            {
                LoadStateCounts_FromDataRow(null, this, rows[0]);
                return;
            }
            foreach (PivotNode_VM node in Children)
            {
                //find the matching data row
                foreach (spPivot_GetStateCounts_Row row in rows)
                {
                    // A child with no matching row keeps its previous counts.
                    if (row.Attrib_Value == node.RawAttribValue)
                    {
                        LoadStateCounts_FromDataRow(this, node, row);
                        break;
                    }
                }
            }
        }

        static void LoadStateCounts_FromDataRow(PivotNode_VM pn, PivotNode_VM cn, spPivot_GetStateCounts_Row row)
        {
            cn.StateCount = new List<int>();
            {
                int state_count = 0;
                // Assumes the row's Activity_State holds indexes 1 to 18; an element is added to
                // the parent when it is shorter, otherwise the value is added on.
                for (int state = 1; state <= 18; state++)
                {
                    state_count = row.Activity_State[state];
                    cn.StateCount.Add(state_count);

                    if (pn != null)
                    {
                        if (pn.StateCount.Count < state)
                            pn.StateCount.Add(state_count);
                        else
                            pn.StateCount[state - 1] += state_count;
                    }
                }
            }
        }

        public override string ToString()
        {
            var description = (Description ?? string.Empty).Trim();
            var subDescription = (SubDescription ?? string.Empty).Trim();

            if (description.Length == 0)
                return subDescription;
            // Identical text is shown once rather than as "A, A".
            if (subDescription.Length == 0 ||
                string.Equals(description, subDescription, StringComparison.Ordinal))
                return description;

            return description + ", " + subDescription;
        }
    }
}
