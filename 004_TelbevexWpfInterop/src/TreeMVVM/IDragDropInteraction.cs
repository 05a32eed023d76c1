/*
 * A contract for tree drag-and-drop. It holds the current drop-target node, which can be set, read
 * and cleared, and offers async hooks for drag start, drag-over, target validation and drop, each
 * given the Tree.
 */
using Telbevex.Base.ViewModels;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.WpfInterop.TreeMVVM
{
    public interface IDragDropInteraction
    {
        void ClearDropNode();
        GenericNode_VM GetDropNode();
        void SetDropNode(GenericNode_VM node);
        Task DragStart(Tree tree);
        Task Drop(object sender, DragEventArgs e, Tree tree);
        Task<bool> IsValidDragDropTarget(object sender, DragEventArgs e, Tree tree);
        Task PreviewDragOver(object sender, DragEventArgs e, Tree tree);
    }
}
