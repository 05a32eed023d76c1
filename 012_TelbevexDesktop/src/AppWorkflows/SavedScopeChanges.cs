/*
 * Fills a SavedScope's source kind and numbered SystemAtts slots from activity ids, work history,
 * search text, user-driven events or the current pivot tree selection, and moves the app's live
 * scope onto a set of pivot nodes. Every Populate_ method calls PrePopulate before writing any
 * slot. SwitchToSavedScope reverses the pivot-tree case: slot 11 gives the tree id, and slots 9
 * and 10 give the serialised parent and selected nodes. The nodes it gets back go through
 * ScopeToPivotTreeNodes, which writes the shared App.CurrentScopeContainer state and then
 * refreshes the dashboard.
 */
namespace Telbevex.Desktop.AppWorkflows;

using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.Clipboard;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.L4.Toolbox.AE.Tools.Scopes;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;
using static Telbevex.Base.Objects.PivotTree.SavedScope;
using WpfInterop;
using System.Threading.Tasks;
using System.Windows.Input;
using Telbevex.Desktop.GeneralControls.UserList;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.L4.Toolbox.AE.Tools.Users;
using Telbevex.L4.Toolbox.Telbevex.Tools.Users;
using Telbevex.Desktop.AppWorkflows.TeamPicker;
using Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Cross-module glue for Saved Scopes: populating a SavedScope from the
/// current tree/filter/paste content, and resolving the nodes for a given Pivot tree.
/// </summary>
public static class SavedScopeChanges
{
    /// <summary>
    /// Sets the source kind in C and calls AddEmptyDataRecs, so each Populate_ method starts here
    /// before writing any SystemAtts[n].DataRec value.
    /// </summary>
    public static void PrePopulate(SavedScope s, SavedScope.ScopeSource c)
    {
        s.C = c;
        s.AddEmptyDataRecs();
    }

    public static void Populate_ActivityIds(SavedScope s, List<int> ai_ids)
    {
        PrePopulate(s, ScopeSource.ActivityIds);
        // Ids are stored comma-joined in slot 6, so [12, 40, 7] becomes "12,40,7" and an empty
        // list gives an empty string; pivot-tree scopes put filter.param1 in the same slot, so C
        // decides how slot 6 is read.
        s.SystemAtts[6].DataRec.v = string.Join(",", ai_ids);
    }

    public static void Populate_WorkHistory(SavedScope s, List<int> xo_ids)
    {
        PrePopulate(s, ScopeSource.WorkHistory);
        // Uses the same slot 6 layout as activity ids; only the source kind in C tells the two
        // apart.
        s.SystemAtts[6].DataRec.v = string.Join(",", xo_ids);
    }

    /// <summary>
    /// Slot layout written here: 0 parent where, 1 group by, 2 a fixed "0", 3 the tree's D, 4
    /// newline-joined node strings, 5 to 8 filter values, 9 serialised parent of the first node, 10
    /// the selected nodes, 11 the tree id. SwitchToSavedScope reads slots 9, 10 and 11 back, so
    /// those positions must stay in step with it.
    /// </summary>
    public static void Populate_PivotTree(
        SavedScope s,
        Telbevex.Base.ViewModels.Pivot.PivotCore_VM core,
        PivotTree pt,
        PivotTreeFilter filter,
        List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> ScopedToPivotTreeNodes,
        List<string> ScopedToNodesStringArray)
    {
        PrePopulate(s, ScopeSource.PivotTree);
        // A null tree leaves D, slot 3 and slot 11 null.
        s.D = pt?.D;
        if (filter != null)
        {
            s.B = filter.Category;
        }
        // The where clause and group-by come from PivotSelection over the same nodes, the same
        // call UpdateFilterWhereClauseToNewScopedNodes makes for the live filter.
        System.Tuple<string, string> tuple = new Telbevex.Base.ViewModels.Pivot.PivotSelection(core, ScopedToPivotTreeNodes).GetParentWhere_and_GroupBy();
        var parent_where = tuple.Item1;
        var group_by = tuple.Item2;
        var work_time_activity_rel_id = "0";

        s.SystemAtts[3].DataRec.v = pt?.D;
        // A null string array skips slot 4 and leaves whatever PrePopulate put there.
        if (ScopedToNodesStringArray != null)
            s.SystemAtts[4].DataRec.v = string.Join(Environment.NewLine, ScopedToNodesStringArray);
        s.SystemAtts[0].DataRec.v = parent_where;
        s.SystemAtts[1].DataRec.v = group_by;
        s.SystemAtts[2].DataRec.v = work_time_activity_rel_id;
        // Like the line for B above, these reads of filter are guarded, so a null filter leaves
        // slots 5 to 8 unset.
        if (filter != null)
        {
            s.SystemAtts[5].DataRec.v = string.Join(",", filter.VisibleActivityStates);
            s.SystemAtts[6].DataRec.v = filter.param1;
            s.SystemAtts[7].DataRec.v = filter.param2;
            s.SystemAtts[8].DataRec.v = filter.param3;
        }
        // SwitchToSavedScope reads this slot as a double and truncates it to the int tree id.
        s.SystemAtts[11].DataRec.v = pt?.id; // PivotTree_Id
        if (ScopedToPivotTreeNodes?.Count > 0)
        {
            // The parent is taken from the first node only; a first node with no parent leaves
            // slot 9 unset.
            if (ScopedToPivotTreeNodes[0].ParentNode is not null)
            {
                // The casts to PivotNodeWPF_VM throw InvalidCastException for nodes of any other
                // node type.
                string within = ((PivotNodeWPF_VM)ScopedToPivotTreeNodes[0].ParentNode).Serialise(true);
                s.SystemAtts[9].DataRec.v = within;
            }
            var selectedNodes_list = new List<string>();
            foreach (var _node in ScopedToPivotTreeNodes)
                selectedNodes_list.Add(((PivotNodeWPF_VM)_node).Serialise(false));
            // Nodes are joined with "!|!|!", so the serialised nodes "a" and "b" give "a!|!|!b".
            // SwitchToSavedScope passes this string to PivotNode_VM.Deserialise.
            string selectedNodes = string.Join("!|!|!", selectedNodes_list);
            s.SystemAtts[10].DataRec.v = selectedNodes;
        }
    }

    /// <summary>
    /// Populate from the live app.
    /// </summary>
    public static void Populate_PivotTree_FromCurrentApp(SavedScope s)
    {
        PivotTreeFilter? filter = App.CurrentScopeContainer.CurrentPivotTreeFilter;
        PivotTree? pt = App.CurrentScopeContainer.gcw.ScopedToPivotTree;
        var core = App.CurrentScopeContainer.CurrentPivotCore;

        var _nodes = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes;
        // A null list from the container is replaced by a local list only; the container itself is
        // not updated.
        _nodes ??= new List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM>();

        // With no scoped nodes, GetParentNode's zero-count branch returns the tree root, so the
        // saved scope covers the whole tree.
        if (_nodes.Count == 0)
        {
            // choose the root node
            var root = GetParentNode(core, _nodes);
            _nodes.Add(root);
        }

        var ScopedToNodesStringArray = HelperClasses.GetScopedToNodesStringArray(_nodes);
        Populate_PivotTree(s, core, pt, filter, _nodes, ScopedToNodesStringArray);
    }

    public static void Populate_SearchQuery(SavedScope s, string searchString, List<int> VisibleActivityStates)
    {
        PrePopulate(s, ScopeSource.SavedSearch);
        s.D = searchString;
        // Search scopes keep the query text in D and the visible states in slot 5, the same slot
        // pivot-tree scopes use for their filter's states.
        s.SystemAtts[5].DataRec.v = string.Join(",", VisibleActivityStates);
    }

    public static void Populate_UserDrivenEvents(SavedScope s, List<int> ude_ids)
    {
        PrePopulate(s, ScopeSource.UserDrivenEvents);
        s.SystemAtts[6].DataRec.v = string.Join(",", ude_ids);
    }

    /// <summary>Create the SavedScope object in the given folder, optionally writing it to the database.</summary>
    public static async Task<SavedScope> CreateAndSaveInScopesTree(int parent_folder_id, bool writeToDatabase)
    {
        // The new scope is built by CreateSavedScopeTool through the general tool runner, and the
        // Value of its result is returned.
        var r = await GeneralContext.Tools.Execute(
            new CreateSavedScopeTool(),
            new CreateSavedScopeInput(parent_folder_id, writeToDatabase));
        return r.Value;
    }

    /// <summary>
    /// Switch the app scope to the selected nodes of the given core.
    /// </summary>
    public static async Task ScopeToPivotTreeNodes(
        Telbevex.Base.ViewModels.Pivot.PivotCore_VM core,
        List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> selectedNodes)
    {
        // The desktop context is reached through the main window's DataContext; each cast throws
        // if the window or its view models are of another type.
        var desktopCore = ((Telbevex.Desktop.MainInterface.MainWindow_VM)((MainDesktopWindow)System.Windows.Application.Current.MainWindow).DataContext).Dash_VM.vm_Context;
        desktopCore.ApplyClipboardContents(core, selectedNodes, false);

        App.CurrentScopeContainer.gcw.ScopedToPivotTree = core.pt;
        if (App.CurrentScopeContainer.CurrentPivotTreeFilter != null)
        {
            // A core with no tree sets the filter's tree id to 0.
            App.CurrentScopeContainer.CurrentPivotTreeFilter.PivotTreeId = core.pt?.id ?? 0;
        }
        App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes = selectedNodes;
        // The where clause is only updated when there is a current filter.
        if (App.CurrentScopeContainer.CurrentPivotTreeFilter != null)
            UpdateFilterWhereClauseToNewScopedNodes(core, selectedNodes, App.CurrentScopeContainer.CurrentPivotTreeFilter);

        // The tree, nodes and where clause are all set on the container before this switch and the
        // dashboard refresh, so both work on the new scope.
        await App.CurrentScopeContainer.gcw.SwitchContext_Insights();

        var dash_vm = (AllDashboards_VM)App.CurrentScopeContainer.gcw.pivotDash.DataContext;
        dash_vm.isRoot = false;
        await dash_vm.RefreshClicked(
            App.CurrentScopeContainer.gcw.Dispatcher,
            AllDashboards_VM.WhatToRefresh.JustDashboard);
    }

    #region paste a selection as the new scope

    /// <summary>
    /// Returns without doing anything on a null payload, a source that is not a pivot core, or an
    /// empty selection. Only the first selected node's type is checked; the rest are cast directly.
    /// </summary>
    public static async Task ScopeToPivotTreeNodes(Payload payload)
    {
        if (payload == null) return;

        if (payload.Source == null || payload.Source is not Telbevex.Base.ViewModels.Pivot.PivotCore_VM)
        {
            return;
        }
        var core = (Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.PivotCoreWPF_VM)payload.Source;
        if (core.SelectedNodes == null || core.SelectedNodes.Count == 0 || core.SelectedNodes[0] is not Telbevex.Base.ViewModels.Pivot.PivotNode_VM)
        {
            return;
        }
        List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> nodes = new();
        foreach (var _node in core.SelectedNodes)
        {
            nodes.Add((Telbevex.Base.ViewModels.Pivot.PivotNode_VM)_node);
        }
        await ScopeToPivotTreeNodes(core, nodes);
    }

    #endregion

    #region switch to a saved scope

    /// <summary>
    /// Load the tree the scope belongs to in combobox-only mode,
    /// then select the scope's stored nodes via Scope-to-nodes.
    /// </summary>
    public static async Task SwitchToSavedScope(SavedScope scope)
    {
        Mouse.SetCursor(Cursors.Wait);
        // Called before the try block, so the use is stamped even if the switch then fails;
        // SavedScopeLastUsed stamps a scope at most once per UTC day.
        SavedScopeLastUsed.Touch(scope.id);
        try
        {
            // Saved scopes (id > 0) always reload their system records. Unsaved ones reload only
            // when slot 11 is missing, so their in-memory values are kept.
            if (scope.id > 0 || scope.SystemAtts == null
                || scope.SystemAtts.Count <= 11
                || scope.SystemAtts[11].DataRec == null)
            {
                scope.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(scope);
            }
            int treeId = (int)scope.SystemAtts[11].DataRec.vDouble();

            // The scope's filter replaces the current one before the tree loads, so
            // ScopeToPivotTreeNodes later updates this new filter's where clause.
            var newFilter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            newFilter.PopulateFromSavedScope(scope);
            App.CurrentScopeContainer.CurrentPivotTreeFilter = newFilter;

            var pivotTreeDashboard = App.CurrentScopeContainer.gcw.pivotDash;
            var dash_vm = (AllDashboards_VM)pivotTreeDashboard.DataContext;

            using (dash_vm.pivottrees_vm.HoldScopeHistory())
            {
                // combobox only mode
                if (!dash_vm.pivottrees_vm.SwitchToPivotTree_ComboBoxOnly(treeId))
                    return;

                // now we've selected the tree, so load the tree
                await dash_vm.pivottrees_vm.SelectedIndexChanged_LoadNewTree_Happens_on_PropertyChanged();

                // now that the tree is loaded, let's get the saved scope's selected nodes
                var within = scope.SystemAtts[9].DataRec.vString();
                // Slots 9 and 10 hold the strings written by Populate_PivotTree.
                var selectedNodes_concat = scope.SystemAtts[10].DataRec.vString();
                var nodesToScopeTo = PivotNode_VM.Deserialise(
                    dash_vm.pivottrees_vm.core,
                    (PivotNode_VM)dash_vm.pivottrees_vm.core.TreeRoot_DataNode,
                    within, selectedNodes_concat);
                // If no stored node can be found in the loaded tree, the scope falls back to the
                // tree root.
                if (nodesToScopeTo.Count == 0)
                {
                    nodesToScopeTo.Add((PivotNode_VM)dash_vm.pivottrees_vm.core.TreeRoot_DataNode);
                }

                // now trigger the scope load
                await ScopeToPivotTreeNodes(dash_vm.pivottrees_vm.core, nodesToScopeTo);
            }
        }
        catch (Exception ex)
        {
            // Errors are shown as a notification with the exception message and are not rethrown.
            Display.Notify("Error switching scope", ex.Message, category: WpfInterop.Display2.Category.Error);
        }
        finally
        {
            // Runs on every path, including the early return when the combobox switch fails.
            Mouse.SetCursor(Cursors.Arrow);
        }
    }

    #endregion

    /// <summary>
    /// Returns null for a null list. One node returns that node itself, more than one returns the
    /// first node's parent, and an empty list returns the tree root. For example, siblings [A, B]
    /// under P give P.
    /// </summary>
    public static PivotNode_VM GetParentNode(Telbevex.Base.ViewModels.Pivot.PivotCore_VM core, List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> scopedNodes)
    {
        PivotNode_VM parent = null;
        if (scopedNodes == null)
        {
            return null;
        }
        if (scopedNodes.Count == 1)
        {
            parent = scopedNodes[0];
        }
        else if (scopedNodes.Count > 1)
        {
            parent = (PivotNode_VM)scopedNodes[0].ParentNode;
        }
        else
        {
            parent = (PivotNode_VM)core.TreeRoot_DataNode;
        }
        return parent;
    }

    /// <summary>
    /// Overwrites parentWhere and group_results_on_attribute on the given filter object in place.
    /// </summary>
    public static void UpdateFilterWhereClauseToNewScopedNodes(
        Telbevex.Base.ViewModels.Pivot.PivotCore_VM core,
        List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> scopedNodes,
        PivotTreeFilter filter)
    {
        var tuple = new Telbevex.Base.ViewModels.Pivot.PivotSelection(core, scopedNodes).GetParentWhere_and_GroupBy();
        filter.parentWhere = tuple.Item1;
        filter.group_results_on_attribute = tuple.Item2;
    }
}
