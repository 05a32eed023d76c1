/*
 * A contract for tree mouse and selection handling. It raises notifications for node and root
 * clicks, context-menu requests and selection changes, and keeps the list of selected nodes. It
 * also tracks a flag for clearing or changing selections in progress, holds the multi-select
 * options, and reacts to nodes collapsing or expanding. Clearing, collapsing and expanding each
 * receive a Dispatcher.
 */
using Telbevex.Base.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;
using static Telbevex.WpfInterop.TreeMVVM.Tree;

namespace Telbevex.WpfInterop.TreeMVVM
{
    public interface IMouseInteraction
    {
        void RaiseNodeRightClicked(GenericNode_VM node);
        void RaiseRootLeftClicked();
        void RaiseRootRightClicked();
        void RaiseSelectionChanged();
        void RaiseShowContextMenu(MouseButtonEventArgs e, GenericNode_VM node);
        void AddSelectedNode(GenericNode_VM node);
        void ClearSelectedNodes(System.Windows.Threading.Dispatcher dispatcher);
        List<GenericNode_VM> GetSelectedNodes();
        void RemoveSelectedNode(GenericNode_VM node);
        bool GetIsClearingOrChangingNodes();
        void SetIsClearingOrChangingNodes(bool b);
        MultiSelectOptions GetMultiSelectOptions();
        void SetMultiSelectOptions(MultiSelectOptions options);
        void ItemIsBeingCollapsed(System.Windows.Threading.Dispatcher dispatcher, GenericNode_VM node_vm);
        void ItemIsBeingExpanded(System.Windows.Threading.Dispatcher dispatcher);
    }
}
