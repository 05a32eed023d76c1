/*
 * A WPF view model for a pivot tree that extends PivotCore_VM with selection tracking, a context
 * menu, refresh that keeps expansion, matching nodes across cores, and dragging a selection out.
 * AddSelectedNode fills SelectedNodes, and ClearSelectedNodes empties it on the dispatcher.
 * ShowMenu, GetSavedScopeFromPivotTreeSelection, OpenSpreadsheet and DragStart all read that same
 * list. Refresh takes the expanded paths, reloads the root's children and then hands the paths to
 * ReExpand, which switches RefreshChildrenOnEveryExpandNode off while it reopens nodes.
 * FindMatchingNode maps a node from another core onto this tree by comparing RawAttribValue at
 * each level.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.Tree;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.ContextFunctions;
using CommunityToolkit.Mvvm.Input;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.TreeMVVM;
using InteropVM = Telbevex.WpfInterop.TreeMVVM;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF
{
    public class PivotCoreWPF_VM : PivotCore_VM, IDisposable, IMouseInteraction, IDragDropInteraction, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Read and written through GetIsClearingOrChangingNodes and SetIsClearingOrChangingNodes;
        /// ClearSelectedNodes holds it true while it clears the selection.
        /// </summary>
        private bool _IsClearingOrChangingNodes = false;
        /// <summary>
        /// Created on the first ShowMenu call and reused after that.
        /// </summary>
        private ContextFunctions.Menu _menu = null;

        // Controls whether each clause row shows the trailing folder count.
        public bool ShowFolderCounts { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Overrides the base hook so that base-class property changes reach WPF bindings through
        /// this class's PropertyChanged event; with no subscribers nothing is raised.
        /// </summary>
        protected override void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        public CachedImages CachedImages { get; set; }
     
        public DataTemplateSelector CustomNodeTemplateSelector { get; set; }

        /// <summary>
        /// The only selection store in this class; GetSelectedNodes hands out this same instance,
        /// so callers that change the list change the selection.
        /// </summary>
        public List<GenericNode_VM> SelectedNodes { get; } = new();

        public PivotCoreWPF_VM(int authd_user_id, List<ActivityStateForAppScope> GroupedActivityStates)
            : base(authd_user_id, GroupedActivityStates)
        {
            this.CachedImages = new CachedImages();
            CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();

            // Multi-select is limited to siblings by default; SetMultiSelectOptions can change it.
            AllowMultiSelect = InteropVM.Tree.MultiSelectOptions.AllowMulti_SiblingsOnly;

            /*
             *  ************** CRITICAL ***********
            */
            this.RefreshChildrenOnEveryExpandNode = true;
        }

        public void Dispose()
        {
            // Only drops the image cache and the template selector; the menu, the selection and
            // the tree are left as they are.
            this.CachedImages = null;
            CustomNodeTemplateSelector = null;
        }

        public PivotCoreWPF_VM ClonePartial()
        {
            // The clone gets its own copy of Filter but shares pt and TreeRoot_DataNode with this
            // core, so both cores work on the same root data node; the selection, the menu and
            // ShowFolderCounts are not copied.
            return new PivotCoreWPF_VM(authd_user_id: this.authd_user_id, GroupedActivityStates: this.GroupedActivityStates)
            { Filter = this.Filter.Clone(), proj_id = this.proj_id, pt = this.pt, TreeRoot_DataNode = this.TreeRoot_DataNode };
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Declared with new, so a call made through a PivotCore_VM reference reaches the base
        /// member, not this empty one.
        /// </summary>
        public new void RaiseNodeRightClicked(GenericNode_VM node)
        {
        }
        public new virtual void RaiseRootLeftClicked()
        {
        }
        public new virtual void RaiseRootRightClicked()
        {
            // Right-clicking the root opens the menu for whatever is currently selected, which may
            // be nothing.
            this.ShowMenu();
        }
        public new virtual void RaiseSelectionChanged()
        {
            this.SelectionChanged?.Invoke(this, null);
        }
        public new virtual void RaiseShowContextMenu(System.Windows.Input.MouseButtonEventArgs e, GenericNode_VM node)
        {
            // Cap-notice nodes get no context menu.
            if (node is PivotNodeWPF_VM pnw)
            {
                if (pnw.IsCapNotice)
                    return;
            }
            this.ShowMenu();
        }


        //=== IMouseInteraction =========================================================
        public Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions AllowMultiSelect { get; set; }
        public Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions GetMultiSelectOptions()
        {
            return AllowMultiSelect;
        }

        public void SetMultiSelectOptions(Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions options)
        {
            this.AllowMultiSelect = options;
        }


        public bool GetIsClearingOrChangingNodes()
        {
            return this._IsClearingOrChangingNodes;
        }
        public void SetIsClearingOrChangingNodes(bool b)
        {
            this._IsClearingOrChangingNodes = b;
        }


        public bool IsTreeRootSelected { get; set; }
        public void AddSelectedNode(GenericNode_VM node)
        {
            // Cap-notice nodes are never added, so they can't be part of the selection.
            if (node is PivotNodeWPF_VM pnn)
            {
                if (pnn.IsCapNotice)
                    return;
            }

            // There is no duplicate check, so adding the same node twice lists it twice.
            this.SelectedNodes.Add(node);
        }
        public void ClearSelectedNodes(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Dispatcher.Invoke runs synchronously, so the flag stays set for the whole clear on
            // the UI thread and is reset after it.
            this.SetIsClearingOrChangingNodes(true);

            this.IsTreeRootSelected = false;
            dispatcher.Invoke(() =>
            {
                // When nothing is selected, SelectionChanged is not raised.
                if (this.SelectedNodes != null)
                    if (this.SelectedNodes.Count > 0)
                    {
                        foreach (var item in this.SelectedNodes)
                        {
                            // Each node is deselected before the list is emptied, so the view's
                            // highlight matches the empty list.
                            item.IsSelected = false;
                        }
                        this.SelectedNodes.Clear();
                        RaiseSelectionChanged();
                    }
            });

            this.SetIsClearingOrChangingNodes(false);
        }

        public List<GenericNode_VM> GetSelectedNodes()
        {
            return this.SelectedNodes;
        }

        public void RemoveSelectedNode(GenericNode_VM node)
        {
            // List.Remove drops only the first occurrence and raises no SelectionChanged.
            this.SelectedNodes.Remove(node);
        }

        public void ItemIsBeingCollapsed(System.Windows.Threading.Dispatcher dispatcher, GenericNode_VM node_vm)
        {
            // Collapsing any node clears the whole selection, not just the nodes under it.
            this.ClearSelectedNodes(dispatcher);
        }

        public void ItemIsBeingExpanded(System.Windows.Threading.Dispatcher dispatcher)
        {
            this.ClearSelectedNodes(dispatcher);
        }
        //<=== IMouseInteraction =========================================================


        public async void ShowMenu()
        {
            if (_menu == null)
            {
                _menu = new ContextFunctions.Menu(this);
            }
            var svc = new List<Telbevex.Base.Objects.Obj>();
            // The foreach casts each entry, so every selected node must be a PivotNodeWPF_VM or an
            // InvalidCastException is thrown.
            foreach (PivotNodeWPF_VM item in this.SelectedNodes)
            {
                svc.Add(item.Obj);
            }
            // The menu opens only when PrepForPopupAsync returns true for the selected objects.
            if (await this._menu.PrepForPopupAsync(svc))
            {
                _menu.IsOpen = true;
            }

        }


        public async Task Refresh(System.Windows.Threading.Dispatcher dispatcher)
        {

            var expanded = ExpandedPaths();            // snapshot before LoadChildren nukes the tree

            await this.TreeRoot_DataNode.LoadChildren(this, dispatcher);

            // The paths are plain arrays taken beforehand, so they still point the way after the
            // old node objects are replaced.
            await ReExpand(dispatcher, expanded);
        }

        public List<string[]> ExpandedPaths()
        {
            // The as cast passes null to the helper when the root is not a PivotNode_VM.
            return PivotTreeHelpers.ExpandedPaths(this.TreeRoot_DataNode as PivotNode_VM);
        }

        public async Task ReExpand(System.Windows.Threading.Dispatcher dispatcher,
                                   List<string[]> paths)
        {
            // With no paths, or a root of another type, nothing is reloaded or expanded.
            if (paths == null || paths.Count == 0) return;
            if (!(this.TreeRoot_DataNode is PivotNode_VM root)) return;

            // The flag is turned off so that setting IsExpanded here does not reload children a
            // second time; finally restores it even if loading throws.
            bool refreshOnExpand = this.RefreshChildrenOnEveryExpandNode;
            this.RefreshChildrenOnEveryExpandNode = false;
            try
            {
                foreach (var path in paths)
                {
                    var node = PivotTreeHelpers.FindByPath(root, path);
                    if (node == null) continue;   // e.g. redundant single-child node collapsed away

                    // Only nodes whose children are not loaded yet are loaded, in path order, so a
                    // parent is loaded before its child path is looked up.
                    if (node.HasChildren && !node.ChildrenLoaded)
                        await node.LoadChildren(this, dispatcher);

                    dispatcher.Invoke(() => node.IsExpanded = true);
                }
                // Awaiting an empty action at ContextIdle returns only after the dispatcher has
                // worked through its higher-priority queue, such as the layout caused by the
                // expansions.
                await dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
            finally
            {
                this.RefreshChildrenOnEveryExpandNode = refreshOnExpand;
            }
        }

        /// <summary>
        /// The result has the same length and order as the input; a node with no match falls back
        /// to the other core's node itself.
        /// </summary>
        public async Task<List<PivotNode_VM>> MatchNodes(System.Windows.Threading.Dispatcher dispatcher, List<PivotNode_VM> nodes)
        {
            var matched = new List<PivotNode_VM>();
            foreach (var item in nodes)
            {
                matched.Add(await FindMatchingNode(dispatcher, item) ?? item);
            }
            return matched;
        }

        public async Task<PivotNode_VM> FindMatchingNode(System.Windows.Threading.Dispatcher dispatcher, PivotNode_VM pn_onOtherCore)
        {
            // Level 0 is the root, which maps straight to this tree's root.
            if (pn_onOtherCore.Level == 0)
            {
                return (PivotNode_VM)this.TreeRoot_DataNode;
            }
            // The first hierarchy entry maps to this root with no comparison, and each later entry
            // picks the child with an equal RawAttribValue. For a hierarchy root, A, B this
            // returns B's counterpart, or null as soon as a level has no match.
            var hierarchy = await PivotTreeHelpers.GetParentHierarchy(pn_onOtherCore);
            PivotNode_VM currNode = null;
            foreach (var node_onOtherCore in hierarchy)
            {
                if (currNode == null)
                {
                    currNode = (PivotNode_VM)this.TreeRoot_DataNode;
                }
                else
                {
                    var found = false;
                    if (!currNode.ChildrenLoaded)
                        await currNode.LoadChildren(this, dispatcher);
                    foreach (PivotNode_VM node in currNode.Children)
                    {
                        if (node.RawAttribValue == node_onOtherCore.RawAttribValue)
                        {
                            currNode = node;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        return null;
                }
            }
            return currNode;
        }
        public async Task<Tuple<SavedScope, List<PivotNode_VM>>> GetSavedScopeFromPivotTreeSelection()
        {
            var nodes = new List<PivotNode_VM>();
            foreach (var item in this.SelectedNodes)
            {
                // Every selected node must be a PivotNode_VM for this cast.
                nodes.Add((PivotNode_VM)item);
            }
            // With an empty selection the scope covers the whole tree through its root.
            if (nodes.Count == 0)
                nodes.Add((PivotNode_VM)this.TreeRoot_DataNode);

            var ss = new Base.Objects.PivotTree.SavedScope();
            var act_ids = Telbevex.Desktop.MainInterface.CurrentContext.HelperClasses.GetScopedToNodesStringArray(nodes);
            // The scope is filled from this core's pt and Filter plus the activity-id array worked
            // out for the same nodes.
            SavedScopeChanges.Populate_PivotTree(ss, this, pt, this.Filter, nodes, act_ids);

            // The node list is returned with the scope so that callers apply exactly the nodes the
            // scope was built from.
            return new Tuple<SavedScope, List<PivotNode_VM>>(ss, nodes);
        }

        public async Task OpenSpreadsheet(Base.Objects.PivotTree.SavedReport savedReport = null)
        {
            var results = await GetSavedScopeFromPivotTreeSelection();
            var ssd = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(System.Windows.Application.Current.MainWindow.Dispatcher, true);
            // The new subset definition gets the selection's nodes and scope, then the optional
            // saved report (null by default), before the spreadsheet workflow starts.
            ssd.ApplySelectedNodes(results.Item2, results.Item1);
            ssd.sso = savedReport;
            await AppWorkflows.OpenSpreadsheet.Go(ssd, true);
        }

        /// <summary>
        /// Holder for the drop target node; apart from its get, set and clear methods nothing in
        /// this class uses it.
        /// </summary>
        private GenericNode_VM _dropNode;
        public void ClearDropNode() { _dropNode = null; }
        public GenericNode_VM GetDropNode() { return _dropNode; }
        public void SetDropNode(GenericNode_VM node) { _dropNode = node; }

        //==== IDragDropInteraction ================================================

        public Task DragStart(InteropVM.Tree tree)
        {
            // Use the currently selected pivot nodes.
            var sel = this.SelectedNodes;
            // Without a selection no drag starts.
            if (sel == null || sel.Count == 0)
                return Task.CompletedTask;

            // Telbevex-owned format with the pivot node ids - activity pivots only, lets the
            // gantt accept dropped pivot selections as WBS filters.
            var obj = new System.Windows.DataObject();
            // Only activity-instance nodes with a positive id count. Ids 12 and 40 give the text
            // "12,40".
            var wbsActivityIds = new System.Collections.Generic.List<int>();
            foreach (var node in sel)
            {
                if (node is PivotNodeWPF_VM pn
                    && pn.Obj?.A == ObjTypes.ActivityInstance
                    && pn.Obj.id > 0)
                    wbsActivityIds.Add(pn.Obj.id);
            }
            // The format is added only when at least one id was found.
            if (wbsActivityIds.Count > 0)
                obj.SetData("WBS_ActivityIds", string.Join(",", wbsActivityIds));

            // Telbevex-owned multi-format payload so the Network Map can rebuild the scope on drop
            // from every pivot node that was dragged.
            //
            //   Telbevex.NetworkMap.PivotSelectors    - tab/newline text in spreadsheet shape:
            //                                          col 0: pivot value label
            //                                          col 1: state sum (INT) -- StateCount.Sum()
            //   Telbevex.NetworkMap.PivotScopeList    - List<SavedScope> parallel to PivotSelectors rows;
            //                                      null where building the scope failed for a row.
            //   Telbevex.NetworkMap.PivotScope        - single SavedScope for the whole pivot selection
            //                                      (all dragged nodes together).
            var sb = new System.Text.StringBuilder();
            var perNodeScopes = new System.Collections.Generic.List<Telbevex.Base.Objects.PivotTree.SavedScope>();
            foreach (var item in sel)
            {
                // Nodes of other types are skipped entirely, so they add neither a row nor a scope
                // entry.
                if (!(item is PivotNodeWPF_VM pn))
                    continue;
                var label = pn.Description ?? "";
                // Tabs and newlines become spaces so that a label can't split a row or a column; a
                // label left empty is skipped before its scope is built, which keeps the two lists
                // parallel.
                label = label.Replace('\t', ' ').Replace('\n', ' ').Trim();
                if (label.Length == 0)
                    continue;
                var sb_count = pn.StateCount;   // List<int>
                // StateCount 3, 0, 5 sums to 8 and gives the row "label\t8\n"; a null or empty
                // list gives 0.
                int stateSum = (sb_count != null && sb_count.Count > 0) ? sb_count.Sum() : 0;

                sb.Append(label).Append('\t').Append(stateSum).Append('\n');

                // Stays null when the item is not a PivotNode_VM, when pt is null, or when
                // building the scope throws.
                Base.Objects.PivotTree.SavedScope perNode = null;
                try
                {
                    // Per-node scope; failure here is non-fatal and leaves the row's entry null.
                    if (item is PivotNode_VM pnn && this.pt != null)
                    {
                        perNode = new Base.Objects.PivotTree.SavedScope();
                        var node_list = new System.Collections.Generic.List<PivotNode_VM> { pnn };
                        var act_ids = Telbevex.Desktop.MainInterface.CurrentContext.HelperClasses.GetScopedToNodesStringArray(node_list);
                        SavedScopeChanges.Populate_PivotTree(perNode, this, this.pt, this.Filter, node_list, act_ids);
                    }
                }
                catch
                {
                    perNode = null;
                }
                // Added once for each row written above, so index i of PivotScopeList belongs to
                // row i of PivotSelectors.
                perNodeScopes.Add(perNode);
            }
            // Both formats are set together and only when at least one row exists.
            if (sb.Length > 0)
            {
                obj.SetData("Telbevex.NetworkMap.PivotSelectors", sb.ToString());
                obj.SetData("Telbevex.NetworkMap.PivotScopeList", perNodeScopes);
            }

            // Combined scope across ALL the dragged nodes. Falls back to the tree root if no
            // pivot nodes are in the selection.
            try
            {
                // The combined scope takes every PivotNode_VM in the selection, including those
                // whose label was empty and so got no row.
                var combined = new System.Collections.Generic.List<PivotNode_VM>();
                foreach (var item in sel)
                {
                    if (item is PivotNode_VM pnCombined)
                        combined.Add(pnCombined);
                }
                // Falls back to the root when no selected node is a PivotNode_VM.
                if (combined.Count == 0 && this.TreeRoot_DataNode is PivotNode_VM rootNode)
                    combined.Add(rootNode);
                // Without pt no combined scope is added, and any exception only drops this format.
                if (combined.Count > 0 && this.pt != null)
                {
                    var combinedScope = new Base.Objects.PivotTree.SavedScope();
                    var combined_act_ids = Telbevex.Desktop.MainInterface.CurrentContext.HelperClasses.GetScopedToNodesStringArray(combined);
                    SavedScopeChanges.Populate_PivotTree(combinedScope, this, this.pt, this.Filter, combined, combined_act_ids);
                    obj.SetData("Telbevex.NetworkMap.PivotScope", combinedScope);
                }
            }
            catch { }

            // With no format on the object no drag is started.
            if (obj.GetFormats().Length == 0)
                return Task.CompletedTask;

            // DoDragDrop runs the whole drag with the tree as its source and returns when it ends.
            System.Windows.DragDrop.DoDragDrop(tree, obj, DragDropEffects.Copy | DragDropEffects.Move);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Drops on this tree do nothing, and it never reports itself as a valid target.
        /// </summary>
        public Task Drop(object sender, System.Windows.DragEventArgs e, InteropVM.Tree tree) { return Task.CompletedTask; }
        public Task<bool> IsValidDragDropTarget(object sender, System.Windows.DragEventArgs e, InteropVM.Tree tree) { return Task.FromResult(false); }

        public Task PreviewDragOver(object sender, System.Windows.DragEventArgs e, InteropVM.Tree tree)
        {
            // Tree-to-tree drag-and-drop is intentionally unsupported.
            e.Effects = DragDropEffects.None;
            // Marking the event handled keeps the no-drop effect from being changed by later
            // handlers for this event.
            e.Handled = true;
            return Task.CompletedTask;
        }

    }
}
