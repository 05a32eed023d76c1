/*
 * Contract for drag-and-drop on a Tree. It tracks the current drop-target node view model and
 * handles drag start, drag-over preview, target validation and drop as async calls, each receiving
 * the Tree involved.
 */
using Telbevex.Base.ViewModels;
using System.Windows;
using Telbevex.Ext.ADO.Extensions;
using System.Threading.Tasks;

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
