/*
 * Adds Ctrl/Shift multi-selection on top of a TreeView, which itself selects one item at a time.
 * SelectionChange uses the view model's multi-select option and the modifier keys to decide
 * whether the existing selection is kept, adds or removes the clicked node and, with Shift, the
 * sibling range from the previous node, then marks every node in the view model's list selected
 * and raises its selection-changed event. ShouldCancelSelectionChange runs on mouse press so that
 * clicking an already selected item keeps a multi-selection. Modifier state is read from the live
 * keyboard at each call.
 */
using Telbevex.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.WpfInterop.TreeMVVM
{
    public static class TreeSelectionLogic
    {
        /// <summary>
        /// Reflection handle to TreeView's non-public IsSelectionChangeActive; GetProperty yields
        /// null when no such property exists, and the block that uses it runs inside a catch.
        /// </summary>
        private static readonly PropertyInfo IsSelectionChangeActiveProperty = typeof(TreeView).GetProperty(
                "IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance);

        private static bool IsCtrlPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        private static bool IsShiftPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        public static void SelectionChange(Tree ctrl, IMouseInteraction core_vm, GenericNode_VM oldNode, GenericNode_VM newNode)
        {
            bool keepSelected = true;
            // Captures the node's state as the TreeView left it: true adds to the selection and
            // false removes, and the Shift range follows the same choice.
            var isSelected = newNode.IsSelected;

            List<GenericNode_VM> selectedNodes;

            switch (core_vm.GetMultiSelectOptions())
            {
                case Tree.MultiSelectOptions.AllowMulti_SiblingsOnly:
                    if (!IsCtrlPressed() && !IsShiftPressed())
                    {
                        keepSelected = false;
                    } else
                    {
                        //Check each node. The selected node will also count as a previous one.
                        //If the parents aren't equal, the selection is cleared.
                        foreach (var node in core_vm.GetSelectedNodes())
                        {
                            if (node.ParentNode != newNode.ParentNode)
                            {
                                keepSelected = false;
                                break;
                            }
                        }
                    }
                    break;

                case Tree.MultiSelectOptions.AllowMulti_All:
                    // Either modifier keeps the selection, wherever in the tree the nodes are.
                    keepSelected = IsCtrlPressed() || IsShiftPressed();
                    break;

                default:
                    //No multi selection
                    keepSelected = false;
                    break;
            }

            // The clear happens before the list is read, so selectedNodes below reflects the
            // cleared state.
            if (!keepSelected)
                core_vm.ClearSelectedNodes(ctrl.Dispatcher);

            selectedNodes = core_vm.GetSelectedNodes();

            //Shift selection
            if (IsShiftPressed() && oldNode != null && newNode.ParentNode == oldNode.ParentNode)
            {
                // The range applies only between siblings. Example: old at index 2, new at 5
                // toggles indices 2, 3 and 4, and the new node is handled after the loop; old at
                // 5, new at 2 toggles 5, 4 and 3.
                GenericNode_VM pNode = oldNode.ParentNode;
                int ix1 = pNode.Children.IndexOf(oldNode),
                    ix2 = pNode.Children.IndexOf(newNode);
                GenericNode_VM node;

                //Add or remove the items between the old and the new node
                if (ix1 < ix2)
                {
                    for (int i = ix1; i < ix2; i++)
                    {
                        node = pNode.Children[i];
                        if (isSelected)
                        {
                            // Checked against the list read before the loop; each index is visited
                            // once, so the range adds no node twice.
                            if (!selectedNodes.Contains(node))
                                core_vm.AddSelectedNode(node);
                        }
                        else
                        {
                            core_vm.RemoveSelectedNode(node);
                        }
                    }
                }
                else
                {
                    for (int i = ix1; i > ix2; i--)
                    {
                        node = pNode.Children[i];
                        if (isSelected)
                        {
                            if (!selectedNodes.Contains(node))
                                core_vm.AddSelectedNode(node);
                        }
                        else
                        {
                            core_vm.RemoveSelectedNode(node);
                        }
                    }
                }
            }

            if (isSelected)
            {
                if (!selectedNodes.Contains(newNode))
                    core_vm.AddSelectedNode(newNode);
            }
            else
            {
                core_vm.RemoveSelectedNode(newNode);
            }

            //Try to select all selected items
            try
            {
                List<GenericNode_VM> selNodes = core_vm.GetSelectedNodes();
                // The TreeView's internal IsSelectionChangeActive is set to true while every node
                // in the view model's list is marked selected, then given back its earlier value;
                // any exception in this block is ignored.
                object original = IsSelectionChangeActiveProperty.GetValue(ctrl.dtvw, null);
                IsSelectionChangeActiveProperty.SetValue(ctrl.dtvw, true, null);
                foreach (var node in selNodes)
                {
                    node.IsSelected = true;
                }
                IsSelectionChangeActiveProperty.SetValue(ctrl.dtvw, original, null);
            }
            catch (Exception) { }

            // Raised on every call, even when the resulting selection is unchanged.
            core_vm.RaiseSelectionChanged();
        }

        /// <summary>
        /// True only when the pressed item is already selected, neither Ctrl nor Shift is down and
        /// more than one node is selected; e.g. three selected nodes and a plain click on one keeps
        /// all three. A null list counts as no multi-selection.
        /// </summary>
        public static bool ShouldCancelSelectionChange(TreeViewItem tvi, IMouseInteraction core_vm)
        {
            if (tvi.IsSelected)
            {
                if (!IsCtrlPressed() && !IsShiftPressed())
                {
                    List<GenericNode_VM> selectedNodes = core_vm.GetSelectedNodes();

                    if (selectedNodes != null && selectedNodes.Count > 1)
                    {                        
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
