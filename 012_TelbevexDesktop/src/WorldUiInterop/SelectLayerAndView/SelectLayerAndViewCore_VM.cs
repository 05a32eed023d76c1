/*
 * View model for the layer-and-view selection tree: it keeps the selection context it is given and
 * starts with an empty node flagged as the tree's root.
 */
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop.Tree;


namespace Telbevex.Desktop.WorldUiInterop.SelectLayerAndView
{
    public class SelectLayerAndViewCore_VM : WpfCore_VM
    {
        public AE_selection_context                       Context            { get; set; }

        public SelectLayerAndViewCore_VM(AE_selection_context context)
        {
            Context      = context;

            this.TreeRoot_DataNode = new SelectLayerAndViewNode_VM() { IsRootNode = true };
        }
    }

//end namespace
}
