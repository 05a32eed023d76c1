/*
 * Forwards mouse, drag-and-drop, expand/collapse and selection events from the inner TreeView dtvw
 * to the view model set as DataContext. Each handler checks which interfaces the DataContext
 * implements (IDragDropInteraction, IMouseInteraction, GenericCore_VM) and skips what it lacks. A
 * drag starts only after a left press records a start point and the pressed mouse then moves more
 * than 16 units on either axis. Selection changes go to TreeSelectionLogic under a view model
 * guard flag, so the selection updates it makes do not re-enter the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.ViewModels;

namespace Telbevex.WpfInterop.TreeMVVM
{
    /// <summary>
    /// Interaction logic for Tree.xaml
    /// </summary>
    public partial class Tree : UserControl
    {
        /// <summary>
        /// Raised after each selection change this control handles, including a clear; not raised
        /// when the view model's guard flag makes the handler return early.
        /// </summary>
        public event System.EventHandler SelectionHasChanged;

        #region multi select

        public enum MultiSelectOptions
        {
            None,
            AllowMulti_SiblingsOnly,
            AllowMulti_All
        }

        /// <summary>
        /// Falls back to None when the DataContext does not implement IMouseInteraction; otherwise
        /// the view model decides.
        /// </summary>
        private MultiSelectOptions AllowMultiSelect
        {
            get
            {
                if (DataContext is not IMouseInteraction)
                    return MultiSelectOptions.None;

                return ((IMouseInteraction)DataContext).GetMultiSelectOptions();
            }
        }
        #endregion

        /// <summary>
        /// The origin (0,0) serves as the marker for no pending drag; Dtvw_MouseMove tests for it.
        /// </summary>
        private Point _LeftMouseDragStartPoint;

        public Tree()
        {
            this.InitializeComponent();
            dtvw.MouseMove += Dtvw_MouseMove;
            dtvw.PreviewDragOver += Dtvw_PreviewDragOver;
            dtvw.PreviewMouseLeftButtonDown += Dtvw_PreviewMouseLeftButtonDown;
            dtvw.Drop += Dtvw_Drop;
            // Expanded and Collapsed are routed events that bubble from any TreeViewItem, so one
            // handler on the TreeView covers nodes at every depth.
            dtvw.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(this.ItemCollapsed));
            dtvw.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(ItemExpanded));

            dtvw.SelectedItemChanged += Dtvw_SelectedItemChanged;
            dtvw.MouseLeftButtonDown += Dtvw_MouseButtonDown;
            dtvw.MouseRightButtonDown += Dtvw_MouseButtonDown;
        }

        /// <summary>
        /// Hands the inner TreeView to the core view model whenever a GenericCore_VM becomes the
        /// DataContext; other DataContext types are ignored.
        /// </summary>
        private void Tree_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && DataContext is GenericCore_VM)
                ((GenericCore_VM)DataContext).DataContextChanged(dtvw);
        }

        /// <summary>
        /// Hit-tests the point against this control and walks up the visual tree to the enclosing
        /// TreeViewItem, returning null when no item encloses the hit element.
        /// </summary>
        public TreeViewItem GetTreeViewItemFromPoint(Point p)
        {
            var hitTestResult = this.InputHitTest(p);

            return VisualTreeHelpers.FindParent<TreeViewItem>((DependencyObject)hitTestResult);
        }

        private void ClearDragStartPoint()
        {
            _LeftMouseDragStartPoint = new Point(0, 0);
        }

        private void Dtvw_Drop(object sender, DragEventArgs e)
        {
            if (DataContext == null || !(DataContext is IDragDropInteraction))
                return;

            ((IDragDropInteraction)DataContext).Drop(sender, e, this);
        }

        private void Dtvw_MouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext == null || !(DataContext is IDragDropInteraction))
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                ClearDragStartPoint();

            // No start point is recorded (cleared, button released, or the press fell in an item's
            // leftmost 16 units), so no drag can begin.
            if (_LeftMouseDragStartPoint.X == 0 && _LeftMouseDragStartPoint.Y == 0)
                return;

            Point p = e.GetPosition(dtvw);
            var diff = _LeftMouseDragStartPoint - p;
            // Example: start (100,50), current (110,70) gives diff (-10,-20); |Y| of 20 exceeds
            // 16, so the drag starts, and the point is cleared first so one press starts at most
            // one drag.
            if (Math.Abs(diff.X) > 16 || Math.Abs(diff.Y) > 16)
            {
                ClearDragStartPoint();
                ((IDragDropInteraction)DataContext).DragStart(this);
            }
        }

        private void Dtvw_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (DataContext == null || !(DataContext is IDragDropInteraction))
                return;

            ((IDragDropInteraction)DataContext).PreviewDragOver(sender, e, this);
        }

        /// <summary>
        /// Records a possible drag origin and may suppress the TreeView's own selection so clicking
        /// an already selected item keeps a multi-selection.
        /// </summary>
        private void Dtvw_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null || !(DataContext is IDragDropInteraction))
                return;

            ClearDragStartPoint();
            var tvi = GetTreeViewItemFromPoint(e.GetPosition(dtvw));
            if (tvi == null)
                return;

            // Presses within the item's leftmost 16 units record no start point, so they never
            // start a drag.
            if (e.GetPosition(tvi).X > 16)
                _LeftMouseDragStartPoint = e.GetPosition(dtvw);

            if (DataContext is IMouseInteraction core_vm)
            {
                // Marking the event handled stops the TreeView from reducing a multi-selection to
                // the clicked item when a selected node is clicked without Ctrl or Shift.
                if (TreeSelectionLogic.ShouldCancelSelectionChange(tvi, core_vm))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Marks the node collapsed; if the core view model refreshes on every expand and this
        /// node's children were loaded, they are reset, and an IMouseInteraction view model is then
        /// told of the collapse.
        /// </summary>
        private async void ItemCollapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem treeViewItem = (TreeViewItem)e.OriginalSource;
            if (treeViewItem == null) return;

            GenericNode_VM node_vm = treeViewItem.DataContext as GenericNode_VM;
            if (node_vm == null) return;

            node_vm.IsExpanded = false;

            GenericCore_VM core_vm = (GenericCore_VM)this.DataContext;

            if (core_vm != null)
            {
                if (core_vm.RefreshChildrenOnEveryExpandNode && node_vm.ChildrenLoaded)
                    await node_vm.ResetChildren(core_vm, Dispatcher, true);

                if (core_vm is IMouseInteraction)
                    ((IMouseInteraction)core_vm).ItemIsBeingCollapsed(this.Dispatcher, node_vm);
            }
        }

        /// <summary>
        /// Runs in three guarded stages: notify the view model, mark the node expanded while
        /// disabling the core view model, then load children; exceptions in the first two stages
        /// are ignored.
        /// </summary>
        private async void ItemExpanded(object sender, RoutedEventArgs e)
        {
            GenericCore_VM core_vm = null;
            GenericNode_VM node_vm = null;

            try
            {
                core_vm = DataContext as GenericCore_VM;
                if (core_vm == null)
                    return;

                if (core_vm != null && core_vm is IMouseInteraction)
                    ((IMouseInteraction)core_vm).ItemIsBeingExpanded(this.Dispatcher);
            }
            catch (Exception)
            {

            }


            // Keeps the prior IsEnabled so the finally block restores it rather than forcing true.
            bool wasEnabled = false;
            try
            {
                TreeViewItem treeViewItem = (TreeViewItem)e.OriginalSource;

                if (treeViewItem == null)
                    return;

                node_vm = treeViewItem.DataContext as GenericNode_VM;
                if (node_vm == null)
                    return;

                wasEnabled = core_vm.IsEnabled;
                core_vm.IsEnabled = false;
                node_vm.IsExpanded = true;

            }
            catch (Exception)
            {
            }

            try
            {
                if (node_vm == null)
                    return;

                // Children are loaded here only in refresh-on-every-expand mode; otherwise this
                // handler loads nothing.
                if (core_vm.RefreshChildrenOnEveryExpandNode)
                    await node_vm.LoadChildren(core_vm, this.Dispatcher);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                // IsEnabled was turned off only once a node view model was found, so it is
                // restored only in that case.
                if (node_vm != null)
                    core_vm.IsEnabled = wasEnabled;
            }
        }

        /// <summary>
        /// A press on the background Grid or with no source clears all selection and raises the
        /// root click event for that button; a right press on a node selects it and raises the node
        /// right-click and context-menu events.
        /// </summary>
        private async void Dtvw_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null || !(DataContext is IMouseInteraction))
            {
                return;
            }
            var vm = (IMouseInteraction)DataContext;

            var originalSource = e.OriginalSource;

            // Clicked outside of a tree node - deselect all and raise Root click event.
            if (originalSource == null || originalSource is Grid)
            {
                // The TreeView's current node is deselected directly as well as clearing the view
                // model's list.
                if (dtvw.SelectedItem != null)
                    ((GenericNode_VM)dtvw.SelectedItem).IsSelected = false;

                vm.ClearSelectedNodes(this.Dispatcher);

                if (e.ChangedButton == MouseButton.Left)
                    vm.RaiseRootLeftClicked();

                if (e.ChangedButton == MouseButton.Right)
                    vm.RaiseRootRightClicked();

                return;
            }


            // Left presses on a node need nothing here; their selection flows through
            // SelectedItemChanged.
            if (e.ChangedButton == MouseButton.Right)
            {
                GenericNode_VM node = null;

                if (originalSource != null)
                {
                    // The pressed element's DataContext identifies which node was pressed; presses
                    // on anything not bound to a node are ignored.
                    var dataContext = ((FrameworkElement)originalSource).DataContext;
                    if (dataContext == null || !(dataContext is GenericNode_VM))
                        return;

                    node = (GenericNode_VM)dataContext;

                    // Ensure the right-clicked node is selected before showing the context menu.
                    // This is what most users would expect.
                    node.IsSelected = true;
                }

                // Either the source was the Grid or a GenericNode_VM.
                vm.RaiseNodeRightClicked(node);
                vm.RaiseShowContextMenu(e, node);
            }
        }

        private void Dtvw_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //stops all the recursion
            // essentially, everytime a selection occurs, it calls this function
            // in the view model.  when the selection change is cleared.  it calls
            // this function again!!!  recursion!!! to avoid this, we'll catch
            // any selection changes while we're selection a tree... duh

            if (DataContext == null || !(DataContext is IMouseInteraction))
            {
                return;
            }

            var vm = (IMouseInteraction)DataContext;

            if (vm.GetIsClearingOrChangingNodes())
                return;

            // A null or non-node new value means nothing is selected: clear the view model's list
            // and report the change without entering the guarded path.
            if (e.NewValue == null || !(e.NewValue is GenericNode_VM))
            {
                vm.ClearSelectedNodes(this.Dispatcher);

                if (SelectionHasChanged != null)
                    SelectionHasChanged(this, EventArgs.Empty);

                return;
            }

            try
            {
                // Set before any change and reset in finally, so an exception in SelectionChange
                // cannot leave the flag set and block later selection events.
                vm.SetIsClearingOrChangingNodes(true);

                GenericNode_VM newNode = (GenericNode_VM)e.NewValue;
                GenericNode_VM oldNode = null;

                // OldValue is null or another type on a first selection; oldNode then stays null,
                // which turns off Shift range selection.
                if (e.OldValue is GenericNode_VM)
                    oldNode = (GenericNode_VM)e.OldValue;

                TreeSelectionLogic.SelectionChange(this, vm, oldNode, newNode);
            }
            finally
            {
                vm.SetIsClearingOrChangingNodes(false);
            }

            if (SelectionHasChanged != null)
                SelectionHasChanged(this, EventArgs.Empty);
        }
    }

}
