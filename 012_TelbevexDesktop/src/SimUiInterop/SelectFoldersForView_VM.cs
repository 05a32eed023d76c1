/*
 * Builds the tree core for a context, layer and view, with the view as the root node. It also
 * forwards the core's selection changes.
 */
using System;

using Telbevex.Base.External;

using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Desktop.DesktopTreeMVVM.DAD;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.SimUiInterop
{
    public class SelectFoldersForView_VM : BaseWithTree_VM
    {
        /// <summary>
        /// view must be non-null, because its id is read for the core and it becomes the root node.
        /// </summary>
        public SelectFoldersForView_VM(Contexts context, int layer_id, XObj view)
        {
            this.Core = new Telbevex.Desktop.DesktopTreeMVVM.DAD.DADCore_VM(context, layer_id, view.id);
            this.Core.CachedImages = new CachedImages();
            this.Core.CustomNodeTemplateSelector = new Desktop.Tree.TreeNodeTemplateSelector();

            DADNode_VM node = new Desktop.DesktopTreeMVVM.DAD.DADNode_VM();
            node.InitObjAndChildren(this.Core, view);
            this.Core.TreeRoot_DataNode = node;

            this.Core.SelectionChanged += CoreSelectionChanged;
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// The base handler runs first, then the event is forwarded with the core's original sender
        /// and arguments.
        /// </summary>
        public void CoreSelectionChanged(object sender, EventArgs e)
        {
            base.Core_SelectionChanged(sender, e);
            this.SelectionChanged?.Invoke(sender, e);
        }
    }
}
