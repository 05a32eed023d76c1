using Telbevex.Base.ViewModels;
using Material.Icons;


namespace Telbevex.Desktop.SimUiInterop.SelectLayerAndView
{
    /// <summary>
    /// Tree core that keeps the selection context and owns a single root node of the layer-and-view
    /// node type.
    /// </summary>
    public class SelectLayerAndViewCore_VM : WpfInterop.Tree.WpfCore_VM
    {
        public AE_selection_context Context { get; set; }

        public SelectLayerAndViewCore_VM(AE_selection_context context)
        {
            Context = context;

            // The new node type that we expose, inherits from GenericNode_VM in order
            // to support various tree controls
            //
            this.TreeRoot_DataNode = new SelectLayerAndViewNode_VM() { IsRootNode = true };


        }
    }

}
