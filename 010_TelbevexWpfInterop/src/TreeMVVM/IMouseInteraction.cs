/*
 * Contract for the mouse side of a Tree. It raises root and node click, selection-change and
 * context-menu events, and keeps the list of selected GenericNode_VM nodes. It also holds a flag
 * marking when nodes are being cleared or changed and the Tree.MultiSelectOptions mode, and it
 * reacts to nodes being expanded or collapsed. Clearing the selection and the expand and collapse
 * calls also receive a Dispatcher.
 */
using System.Collections.Generic;
using Telbevex.Base.ViewModels;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telbevex.WpfInterop.TreeMVVM
{
    public interface IMouseInteraction
    {
        // Raise events
        void RaiseNodeRightClicked(GenericNode_VM node);
        void RaiseRootLeftClicked();
        void RaiseRootRightClicked();
        void RaiseSelectionChanged();
        void RaiseShowContextMenu(MouseButtonEventArgs e, GenericNode_VM node);

        // Node selection handling
        void AddSelectedNode(GenericNode_VM node);
        void ClearSelectedNodes(Dispatcher dispatcher);
        List<GenericNode_VM> GetSelectedNodes();
        void RemoveSelectedNode(GenericNode_VM node);

        // State management
        bool GetIsClearingOrChangingNodes();
        /// <summary>
        /// Together with GetIsClearingOrChangingNodes, this lets callers set and test a period
        /// while the selection is being cleared or changed.
        /// </summary>
        void SetIsClearingOrChangingNodes(bool b);

        // Multi-select options
        Tree.MultiSelectOptions GetMultiSelectOptions();
        void SetMultiSelectOptions(Tree.MultiSelectOptions options);

        // Node expansion/collapse handling
        void ItemIsBeingCollapsed(Dispatcher dispatcher, GenericNode_VM node_vm);
        void ItemIsBeingExpanded(Dispatcher dispatcher);
    }
}
