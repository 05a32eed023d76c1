/*
 * Connects a WPF TreeView (dtvw) to a view model that may implement IMouseInteraction,
 * IDragDropInteraction or derive from GenericCore_VM, and adds multi-selection, drag start,
 * expand/collapse loading and horizontal-scroll-preserving bring-into-view on top of the standard
 * control. A left press records a drag start point and may defer a plain click; a later mouse move
 * either starts a drag, which cancels the deferral, or the release completes the deferred click
 * through TreeSelectionLogic.SelectAlone. SelectedItemChanged is routed into
 * TreeSelectionLogic.SelectionChange, guarded by the view model's clearing-or-changing flag so
 * that IsSelected writes made during the change do not re-enter it. VisualTreeHelpers supplies the
 * visual-tree walks used for hit testing and for finding the scroll viewer.
 */
using Telbevex.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base.Business;

namespace Telbevex.WpfInterop.TreeMVVM
{
    /// <summary>
    /// Interaction logic for Tree.xaml
    /// </summary>
    public partial class Tree : UserControl
    {
        /// <summary>
        /// Re-entrancy guard: it is true only while item.BringIntoView runs, so the
        /// RequestBringIntoView that this call raises again returns early instead of being adjusted
        /// a second time.
        /// </summary>
        private bool _bringingIntoView;
        /// <summary>
        /// Cached ScrollViewer found inside dtvw's template; FindTreeScrollViewer searches again
        /// whenever the cached one is missing or no longer loaded.
        /// </summary>
        private ScrollViewer? _treeScrollViewer;

        /// <summary>
        /// The view model chooses the mode through GetMultiSelectOptions. In SiblingsOnly, Ctrl or
        /// Shift adds to the selection only when every node already selected shares the clicked
        /// node's parent; in All, Ctrl or Shift is enough.
        /// </summary>
        public enum MultiSelectOptions
        {
            None,
            AllowMulti_SiblingsOnly,
            AllowMulti_All
        }

        /// <summary>
        /// With no DataContext this reports None, so multi-select is off.
        /// </summary>
        private MultiSelectOptions AllowMultiSelect
        {
            get
            {
                IMouseInteraction? _c = (IMouseInteraction)DataContext;
                if (_c == null) { return MultiSelectOptions.None; }
                return _c.GetMultiSelectOptions();
            }
        }

        /// <summary>
        /// Press position relative to dtvw that arms a drag; the point (0,0) means nothing is
        /// armed.
        /// </summary>
        private Point _LeftMouseDragStartPoint;
        /// <summary>
        /// Node to be selected on its own at mouse-up. It is set by a press on a node that is part
        /// of a multi-selection, and cleared by a drag start or by the release itself.
        /// </summary>
        private GenericNode_VM? _soleSelectOnRelease;

        /// <summary>
        /// Expanded and Collapsed are routed events bubbling up from each TreeViewItem, so the
        /// single AddHandler registration on dtvw receives them for every item at any depth.
        /// </summary>
        public Tree()
        {
            InitializeComponent();
            dtvw.MouseMove += Dtvw_MouseMove;
            dtvw.PreviewDragOver += Dtvw_PreviewDragOver;
            dtvw.PreviewMouseLeftButtonDown += Dtvw_PreviewMouseLeftButtonDown;
            dtvw.PreviewMouseLeftButtonUp += Dtvw_PreviewMouseLeftButtonUp;
            dtvw.Drop += Dtvw_Drop;
            dtvw.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(ItemCollapsed));
            dtvw.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(ItemExpanded));
            dtvw.SelectedItemChanged += Dtvw_SelectedItemChanged;
            dtvw.MouseLeftButtonDown += Dtvw_MouseButtonDown;
            dtvw.MouseRightButtonDown += Dtvw_MouseButtonDown;
        }

        /// <summary>
        /// Raised after Dtvw_SelectedItemChanged finishes a clear or a selection change; not raised
        /// when that handler returns early.
        /// </summary>
        public event EventHandler? SelectionHasChanged;


        /// <summary>
        /// Passes the TreeView itself to the view model once the DataContext becomes a
        /// GenericCore_VM.
        /// </summary>
        private void Tree_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is GenericCore_VM)
            {
                ((GenericCore_VM)this.DataContext).DataContextChanged(dtvw);
            }
        }

        /// <summary>
        /// Hit-tests at p relative to this control, then climbs from the hit element's parent to
        /// the nearest TreeViewItem; returns null when no TreeViewItem lies above it.
        /// </summary>
        public TreeViewItem? GetTreeViewItemFromPoint(Point p)
        {
            return VisualTreeHelpers.FindParent<TreeViewItem>(this.InputHitTest(p) as DependencyObject);
        }

        /// <summary>
        /// Replaces a bring-into-view request with one whose horizontal extent comes from
        /// TreeBringIntoViewRules.KeepHorizontal, while the vertical position and height of the
        /// target are kept. When it cannot compute that rectangle, it leaves the request unhandled
        /// so the default behaviour applies.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (_bringingIntoView || e.Handled) { return; }
            if (e.TargetObject is not FrameworkElement item || !item.IsVisible) { return; }

            ScrollViewer? scrollViewer = FindTreeScrollViewer();
            // With no horizontal scrolling possible there is nothing to preserve, so the default
            // handling is left alone.
            if (scrollViewer == null || scrollViewer.ScrollableWidth <= 0 || scrollViewer.ViewportWidth <= 0) { return; }

            // An empty TargetRect stands for the whole item, so the item's render size, starting
            // at its own origin, is used instead.
            Rect target = e.TargetRect.IsEmpty ? new Rect(item.RenderSize) : e.TargetRect;
            if (target.IsEmpty) { return; }

            Rect keepHorizontalRect;
            try
            {
                // TransformToAncestor requires scrollViewer to be an ancestor of item; this check
                // and the InvalidOperationException catch both end the method without handling the
                // request.
                if (!scrollViewer.IsAncestorOf(item)) { return; }

                // X position of the target's left edge in the scroll viewer's coordinates, passed
                // to KeepHorizontal together with the viewport width.
                double itemX = item.TransformToAncestor(scrollViewer).Transform(new Point(target.X, target.Y)).X;
                (double targetX, double width) = TreeBringIntoViewRules.KeepHorizontal(target.X, target.Width, itemX, scrollViewer.ViewportWidth);
                keepHorizontalRect = new Rect(targetX, target.Y, width, target.Height);
            }
            catch (InvalidOperationException)
            {
                return;
            }

            // The request is marked handled so the scroll viewer does not act on the original
            // rectangle; the adjusted rectangle is issued instead, and the flag keeps the
            // resulting nested request from being processed again.
            e.Handled = true;
            _bringingIntoView = true;
            try
            {
                item.BringIntoView(keepHorizontalRect);
            }
            finally
            {
                // Reset in finally, so an exception inside BringIntoView cannot leave every later
                // request ignored.
                _bringingIntoView = false;
            }
        }

        private ScrollViewer? FindTreeScrollViewer()
        {
            // FindVisualChildren walks depth-first, so FirstOrDefault returns the first
            // ScrollViewer met under dtvw, or null when there is none.
            if (_treeScrollViewer != null && _treeScrollViewer.IsLoaded) { return _treeScrollViewer; }

            _treeScrollViewer = VisualTreeHelpers.FindVisualChildren<ScrollViewer>(dtvw).FirstOrDefault();
            return _treeScrollViewer;
        }

        private void ClearDragStartPoint()
        {
            // (0,0) is the "no drag armed" value that Dtvw_MouseMove checks.
            _LeftMouseDragStartPoint = new Point(0, 0);
        }

        /// <summary>
        /// A drop is passed to the view model only when it implements IDragDropInteraction;
        /// otherwise it is ignored.
        /// </summary>
        private void Dtvw_Drop(object sender, DragEventArgs e)
        {
            if (this.DataContext == null || !(this.DataContext is IDragDropInteraction))
            {
                return;
            }

            IDragDropInteraction _c = (IDragDropInteraction)this.DataContext;
            _c.Drop(sender, e, this);
        }

        private void Dtvw_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.DataContext == null || !(this.DataContext is IDragDropInteraction))
            {
                return;
            }

            IDragDropInteraction _c = (IDragDropInteraction)this.DataContext;

            // Releasing the button disarms any pending drag, so a later move with the button up
            // cannot start one.
            if (e.LeftButton != MouseButtonState.Pressed) { ClearDragStartPoint(); }

            if (_LeftMouseDragStartPoint.X == 0 && _LeftMouseDragStartPoint.Y == 0) { return; }
            Point p = e.GetPosition(dtvw);

            var diff = (_LeftMouseDragStartPoint - p);
            // The drag starts once the pointer moves more than 16 units on either axis. Example: a
            // press at (40,10) and a move to (40,27) give diff.Y = -17, so DragStart is called.
            if (Math.Abs(diff.X) > 16 || Math.Abs(diff.Y) > 16)
            {
                // The point is cleared before DragStart, so further moves during the same press do
                // not start the drag again. The deferred plain click is dropped so that the
                // release after a drag leaves the selection as it is.
                ClearDragStartPoint();
                _soleSelectOnRelease = null;
                _c.DragStart(this);
            }
        }

        private void Dtvw_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (this.DataContext == null || !(this.DataContext is IDragDropInteraction))
            {
                return;
            }
            IDragDropInteraction _c = (IDragDropInteraction)this.DataContext;
            _c.PreviewDragOver(sender, e, this);
        }

        private void Dtvw_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null || !(this.DataContext is IDragDropInteraction))
            {
                return;
            }

            // Each press starts with no drag armed; a press that misses every TreeViewItem stays
            // that way.
            ClearDragStartPoint();
            var tvi = GetTreeViewItemFromPoint(e.GetPosition(dtvw));
            if (tvi == null) { return; }

            Point itemPos = e.GetPosition(tvi);

            // Only presses more than 16 units right of the item's left edge arm a drag.
            if (itemPos.X > 16) { _LeftMouseDragStartPoint = e.GetPosition(dtvw); }

            // Plain click on a node currently part of a multi-selection (no
            // modifier): the press shouldn't immediately collapse the
            // selection down to that node (SelectedItemChanged -> ClearSelectedNodes).
            // Instead remember the node and defer; if the pointer comes back
            // up without dragging we complete a plain click at
            // PreviewMouseLeftButtonUp. A drag in progress cancels
            // the deferral (see Dtvw_MouseMove) so drag-and-drop is unaffected.
            IMouseInteraction spc_vm = (IMouseInteraction)this.DataContext;
            // Marking the press handled keeps the TreeView from changing its selection now. The
            // click is completed on release through _soleSelectOnRelease, but only when the press
            // was past the 16-unit margin.
            if (TreeSelectionLogic.ShouldCancelSelectionChange(tvi, spc_vm))
            {
                if (itemPos.X > 16) { _soleSelectOnRelease = tvi.DataContext as GenericNode_VM; }
                e.Handled = true;
            }
        }

        private void Dtvw_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The field is read and cleared before use, so each deferred press completes at most
            // once, even if SelectAlone throws.
            var node = _soleSelectOnRelease;
            _soleSelectOnRelease = null;
            if (node != null && this.DataContext is IMouseInteraction itr)
            {
                TreeSelectionLogic.SelectAlone(this, itr, node);
            }
        }

        /// <summary>
        /// async void handler for every collapsing item. OriginalSource is the item that actually
        /// collapsed, even when the event bubbled up from a nested level.
        /// </summary>
        private async void ItemCollapsed(object sender, RoutedEventArgs e)
        {
            var tvi = (TreeViewItem)e.OriginalSource;
            if (tvi == null) { return; }

            // This is the VM
            var node_vm = (GenericNode_VM)tvi.DataContext;
            if (node_vm == null) { return; }

            // Keeps the view model's expansion state in step with the view before any refresh.
            node_vm.IsExpanded = false;

            // This is the ViewModel of the entire tree
            var core_vm = (GenericCore_VM)this.DataContext;


            // Refresh if a refresh is required.
            if (core_vm != null)
            {
                // When refresh-on-expand is on, the children of a node that was already loaded are
                // reset on collapse; the next expand, in ItemExpanded, then loads them again.
                if (core_vm.RefreshChildrenOnEveryExpandNode == true)
                {
                    if (node_vm.ChildrenLoaded == true)
                    {
                        await node_vm.ResetChildren(core_vm, this.Dispatcher, true);
                    }
                }
            }
            // Notifies the view model after any reset has completed, because the await above
            // finishes first.
            if(core_vm is IMouseInteraction)
            {
                ((IMouseInteraction)core_vm).ItemIsBeingCollapsed(this.Dispatcher, node_vm);
            }
        }

        /// <summary>
        /// Works in three guarded stages: notify the view model, mark the node expanded while
        /// disabling the tree view model, then load the children. Exceptions in the first two
        /// stages are swallowed; in the third they are written to debug output, and IsEnabled is
        /// restored in finally.
        /// </summary>
        private async void ItemExpanded(object sender, RoutedEventArgs e)
        {
            GenericCore_VM core_vm = null;
            GenericNode_VM node_vm = null;
            bool wasEnabled = false;
            try
            {
                // This is the ViewModel of the entire tree
                core_vm = (GenericCore_VM)this.DataContext;
                // A missing view model ends the whole handler, because the return inside try
                // leaves the method.
                if (core_vm == null)
                {
                    return;
                }


                if (core_vm != null)
                {
                    if (core_vm is IMouseInteraction)
                    {
                        ((IMouseInteraction)core_vm).ItemIsBeingExpanded(this.Dispatcher);
                    }
                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                var tvi = (TreeViewItem)e.OriginalSource;
                if (tvi == null)
                {
                    return;
                }

                // This is the VM
                node_vm = (GenericNode_VM)tvi.DataContext;
                if (node_vm == null)
                {
                    return;
                }


                // The previous IsEnabled value is saved so that the finally block restores it,
                // rather than forcing the tree back to enabled.
                wasEnabled = core_vm.IsEnabled;
                core_vm.IsEnabled = false;

                node_vm.IsExpanded = true;
            }
            catch (Exception ex)
            {

            }
            try
            {
                // Children are loaded here only when refresh-on-expand is on; otherwise expanding
                // only sets IsExpanded.
                if (node_vm != null)
                {
                    // Children are loaded here only when refresh-on-expand is on. IsEnabled is
                    // restored even if the load throws.
                    if (core_vm.RefreshChildrenOnEveryExpandNode == true)
                    {
                        await node_vm.LoadChildren(core_vm, this.Dispatcher);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                // Restoring depends on node_vm, which is assigned just before the save and the
                // disable, so the tree is not touched when the handler stopped before reaching
                // them.
                if (node_vm != null)
                {
                    core_vm.IsEnabled = wasEnabled;
                }
            }
        }

        /// <summary>
        /// Handles left and right presses that reach dtvw. A press on empty space (a Grid or no
        /// source) clears the whole selection and raises a root click; a right press on a row fixes
        /// the selection first and then requests the context menu.
        /// </summary>
        private async void Dtvw_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (this.DataContext == null || !(this.DataContext is IMouseInteraction)) { return; }

            IMouseInteraction _c = (IMouseInteraction)this.DataContext;

            object originalSource = e.OriginalSource;

            if (originalSource == null || originalSource is Grid)
            {
                // Mouse Down outside of the Rows
                if (this.dtvw.SelectedItem != null)
                {
                    ((GenericNode_VM)this.dtvw.SelectedItem).IsSelected = false;
                }

                // Both the TreeView's own selected item and the view model's selection list are
                // cleared, so neither keeps a stale node.
                _c.ClearSelectedNodes(this.Dispatcher);

                if (e.ChangedButton == MouseButton.Left)
                {
                    _c.RaiseRootLeftClicked();
                }

                if (e.ChangedButton == MouseButton.Right)
                {
                    _c.RaiseRootRightClicked();
                }
            }
            else
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    // Mouse Down inside of the Rows
                    GenericNode_VM? node = null;
                    if (originalSource != null)
                    {
                        object dataContext = ((FrameworkElement)originalSource).DataContext;
                        if (dataContext == null || !(dataContext is GenericNode_VM)) { return; }
                        node = (GenericNode_VM)dataContext;

                        // Right-clicking a node that is already part of the selection keeps the
                        // multi-selection for the context menu; any other node replaces the
                        // selection.
                        var nodes = _c.GetSelectedNodes();
                        if (nodes == null || !nodes.Contains(node))
                        {
                            TreeSelectionLogic.SelectAlone(this, _c, node);
                        }
                        else
                        {
                            node.IsSelected = true;
                        }

                    }

                    _c.RaiseNodeRightClicked(node);
                    _c.RaiseShowContextMenu(e, node);
                }
            }
        }

        /// <summary>
        /// Translates TreeView selection changes into view-model selection. A non-node new value
        /// clears the selection; a node goes through SelectionChange while the view model's
        /// changing flag is set.
        /// </summary>
        private void Dtvw_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.DataContext == null || !(this.DataContext is IMouseInteraction))
            {
                return;
            }

            IMouseInteraction _c = (IMouseInteraction)this.DataContext;

            // Bail out if we're in the middle of a clear or a selection change
            if (_c.GetIsClearingOrChangingNodes()) { return; }

            // Clear maybe?
            if (e.NewValue == null || !(e.NewValue is GenericNode_VM))
            {
                // A change to null or to a non-node item counts as clearing the selection.
                _c.ClearSelectedNodes(this.Dispatcher);
                SelectionHasChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // OK - it's not a clear.
            try
            {
                // Setting the flag makes the IsSelected writes inside SelectionChange, which can
                // raise SelectedItemChanged again, return early at the guard above; finally resets
                // it even if SelectionChange throws.
                _c.SetIsClearingOrChangingNodes(true);

                // Populate the new node and any that might have been selected
                GenericNode_VM newNode = (GenericNode_VM)e.NewValue;
                GenericNode_VM oldNode = null;
                if (e.OldValue is GenericNode_VM)
                {
                    oldNode = (GenericNode_VM)e.OldValue;
                }

                TreeSelectionLogic.SelectionChange(this, _c, oldNode, newNode);
            }
            finally
            {
                _c.SetIsClearingOrChangingNodes(false);
            }

            SelectionHasChanged?.Invoke(this, EventArgs.Empty);
        }
    }


    /// <summary>
    /// Selection rules for <see cref="Tree"/> - kept as standalone, static
    /// logic rather than hangs off of the view class, so the click/keyboard
    /// paths stay grouped together.
    /// </summary>
    public static class TreeSelectionLogic
    {
        /// <summary>
        /// Reads the live keyboard state at call time, not the modifiers recorded with the mouse
        /// event.
        /// </summary>
        private static bool IsCtrlPressed() => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        private static bool IsShiftPressed() => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        /// <summary>
        /// newNode.IsSelected decides whether the click adds or removes. The multi-select mode and
        /// the modifiers decide whether the existing selection is kept, Shift extends across
        /// siblings, and finally every selected node is marked selected in the view before
        /// RaiseSelectionChanged.
        /// </summary>
        public static void SelectionChange(Tree ctrl, IMouseInteraction core_vm, GenericNode_VM oldNode, GenericNode_VM newNode)
        {
            bool addToSelection = true;

            bool _selectVsDeselect = newNode.IsSelected;
            List<GenericNode_VM> _selectedNodes;

            switch (core_vm.GetMultiSelectOptions())
            {
                // Siblings-only mode compares parents by reference. With nothing selected the loop
                // does not run, so the new node is added to the (empty) selection.
                case Tree.MultiSelectOptions.AllowMulti_SiblingsOnly:
                    if (!(IsCtrlPressed() || IsShiftPressed()))
                    {
                        addToSelection = false;
                    }
                    else
                    {
                        foreach (var node in core_vm.GetSelectedNodes())
                        {
                            // ReSharper disable once PossibleUnintendedReferenceComparison
                            if (node.ParentNode != newNode.ParentNode)
                            {
                                addToSelection = false;
                                break;
                            }
                        }
                    }
                    break;

                case Tree.MultiSelectOptions.AllowMulti_All:
                    addToSelection = IsCtrlPressed() || IsShiftPressed();
                    break;

                default:
                    addToSelection = false;
                    break;
            }

            // Without an add, the selection is cleared first, so the result holds only newNode,
            // plus a Shift range if one applies.
            if (addToSelection == false)
            {
                core_vm.ClearSelectedNodes(ctrl.Dispatcher);
            }

            _selectedNodes = core_vm.GetSelectedNodes();

            // Shift range between siblings: the loops cover the old index inclusive up to the new
            // index exclusive, and newNode itself is handled afterwards. Example: old at 2 and new
            // at 5 visit 2, 3 and 4; old at 5 and new at 2 visit 5, 4 and 3.
            if (IsShiftPressed() && oldNode != null)
            {
                // ReSharper disable once PossibleUnintendedReferenceComparison
                if (newNode.ParentNode == oldNode.ParentNode)
                {
                    var parent = oldNode.ParentNode;

                    int idx_old = parent.Children.IndexOf(oldNode);
                    int idx_new = parent.Children.IndexOf(newNode);
                    GenericNode_VM node_between;

                    if (idx_old < idx_new)
                    {
                        for (int i = idx_old; i < idx_new; i++)
                        {
                            node_between = parent.Children[i];
                            if (_selectVsDeselect)
                            {
                                if (!_selectedNodes.Contains(node_between))
                                {
                                    core_vm.AddSelectedNode(node_between);
                                }
                            }
                            else
                            {
                                core_vm.RemoveSelectedNode(node_between);
                            }
                        }
                    }
                    else
                    {
                        for (int i = idx_old; i > idx_new; i--)
                        {
                            node_between = parent.Children[i];
                            if (_selectVsDeselect)
                            {
                                if (!_selectedNodes.Contains(node_between))
                                {
                                    core_vm.AddSelectedNode(node_between);
                                }
                            }
                            else
                            {
                                core_vm.RemoveSelectedNode(node_between);
                            }
                        }
                    }
                }
            }

            if (_selectVsDeselect)
            {
                if (!_selectedNodes.Contains(newNode))
                {
                    core_vm.AddSelectedNode(newNode);
                }
            }
            else
            {
                core_vm.RemoveSelectedNode(newNode);
            }

            // Mark every node of the selection set as selected, while the
            // TreeView's own selection change is flagged as active.
            try
            {
                // The TreeView's non-public IsSelectionChangeActive is set to true while
                // IsSelected is written on each node, then restored to its saved value. Any
                // exception here is swallowed, and RaiseSelectionChanged still runs.
                var allSelectedNodes = core_vm.GetSelectedNodes();

                object tmpSelectOrFocus = IsSelectionChangeActiveProperty.GetValue(ctrl.dtvw, null);

                IsSelectionChangeActiveProperty.SetValue(ctrl.dtvw, true, null);
                foreach (var node in allSelectedNodes)
                {
                    node.IsSelected = true;
                }
                IsSelectionChangeActiveProperty.SetValue(ctrl.dtvw, tmpSelectOrFocus, null);
            }
            catch (Exception ex)
            {

            }

            core_vm.RaiseSelectionChanged();
        }

        /// <summary>
        /// Replaces the entire selection with just <paramref name="node"/> -
        /// used for a deferred plain click (see
        /// <see cref="ShouldCancelSelectionChange"/>) completed on mouse-up.
        /// </summary>
        public static void SelectAlone(Tree ctrl, IMouseInteraction core_vm, GenericNode_VM node)
        {
            // Clears the list, then marks the node selected. If that write already put node into
            // the list, nothing is added or raised here.
            core_vm.ClearSelectedNodes(ctrl.Dispatcher);
            node.IsSelected = true;
            if (!core_vm.GetSelectedNodes().Contains(node))
            {
                core_vm.AddSelectedNode(node);
                core_vm.RaiseSelectionChanged();
            }
        }

        /// <summary>
        /// True when a mouse-down on <paramref name="tvi"/> would otherwise
        /// immediately collapse a multi-selection down to just this node:
        /// the node is selected, no modifier is pressed and more than one
        /// node is selected. The press is then completed at release instead,
        /// if no drag happened in between (see
        /// Dtvw_PreviewMouseLeftButtonUp/Dtvw_MouseMove).
        /// </summary>
        public static bool ShouldCancelSelectionChange(TreeViewItem tvi, IMouseInteraction core_vm)
        {
            // Example: three nodes selected and a plain press on one of them gives true; the same
            // press with Ctrl, or with a single node selected, gives false.
            if (tvi.IsSelected)
            {
                if (!IsCtrlPressed() && !IsShiftPressed())
                {
                    var selected = core_vm.GetSelectedNodes();
                    if (selected != null && selected.Count > 1) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Looked up once per AppDomain. If the property does not exist the value is null, and the
        /// GetValue call in SelectionChange then throws inside its catch-all block.
        /// </summary>
        private static readonly PropertyInfo IsSelectionChangeActiveProperty =
            typeof(TreeView).GetProperty("IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance)!;
    }


    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Matches the exact runtime type only, not subclasses, and checks startObject itself
        /// first. Returns null when no ancestor matches.
        /// </summary>
        public static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject? startObject, Type type)
        {
            //Walk the visual tree to get the parent(ItemsControl) 
            //of this control
            DependencyObject? parent = startObject;
            while (parent != null)
            {
                if (parent.GetType() == type)
                {
                    break;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
            return parent;
        }

        /// <summary>
        /// Lazy depth-first, pre-order walk: each child is yielded before its own descendants. A
        /// null start yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject? depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject? child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        yield return (T)child;

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Starts at child's parent, so child itself is never returned; subclasses of T match
        /// through the as cast. Reaching the root gives null.
        /// </summary>
        public static T? FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child)!;

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T? parent = parentObject as T;
            if (parent != null)
                return parent;
            else
            {
                //use recursion to proceed with next level
                return FindParent<T>(parentObject);
            }
        }
    }
}
