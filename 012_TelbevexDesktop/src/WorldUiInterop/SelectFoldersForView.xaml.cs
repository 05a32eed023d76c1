/*
 * Shows a folder tree rooted at one view so the user can pick folders from it. InitAsync builds
 * the view model, subscribes to its selection event, sets it as DataContext and then loads the
 * root's children on the application dispatcher. GetSelection reads the view model's selected
 * list, so it only works after InitAsync has set the DataContext. Selection changes travel from
 * the tree core to the view model, which runs the base handling and re-raises them, and then to
 * this control, which raises them again with itself as sender.
 */
using Telbevex.WpfInterop.Tree;
using System;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using System.Collections.Generic;
using Telbevex.Base.External;
using System.Windows.Controls.Primitives;
using System.Windows;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Desktop.Tree;
using Telbevex.Desktop.DesktopTreeMVVM.DAD;
using Telbevex.Base.Rel;
using System.Threading.Tasks;
using static Telbevex.WpfInterop.Helpers;


namespace Telbevex.Desktop.WorldUiInterop
{

    /// <summary>
    /// Interaction logic for SelectFoldersForView.xaml
    /// </summary>
    public partial class SelectFoldersForView : UserControl
    {
        public SelectFoldersForView()
        {
            InitializeComponent();
        }

        public event EventHandler SelectionChanged;
        public async Task InitAsync(Contexts context, int layer_id, XObj view)
        {
            SelectFoldersForView_VM vm = new SelectFoldersForView_VM(context, layer_id, view);
            vm.SelectionChanged += Vm_SelectionChanged;

            // DataContext is assigned before the children load, so the tree is already bound while
            // they arrive.
            DataContext = vm;

            await vm.Core.TreeRoot_DataNode.LoadChildren(vm.Core, Application.Current.Dispatcher );
        }

        public List<Obj> GetSelection()
        {
            // Before InitAsync the DataContext is null, so reading the field here throws.
            return ((SelectFoldersForView_VM)DataContext)._selecteds;
        }

        private void Vm_SelectionChanged(object sender, EventArgs e)
        {
            // The sender is this control, so the owner can cast it to SelectFoldersForView and
            // call GetSelection.
            SelectionChanged?.Invoke(this, null);
        }
    }

    public class SelectFoldersForView_VM : BaseWithTree_VM
    {
        public SelectFoldersForView_VM(Contexts context, int layer_id, XObj view)
        {
            // The core is keyed by the view's id. The root node is built from that same view and
            // then attached, so the tree starts at the view itself.
            Core = new Desktop.DesktopTreeMVVM.DAD.DADCore_VM(context, layer_id, view.id);
            Core.CachedImages = new CachedImages();
            Core.CustomNodeTemplateSelector = new Telbevex.Desktop.Tree.TreeNodeTemplateSelector();
            DesktopTreeMVVM.DAD.DADNode_VM root = new DesktopTreeMVVM.DAD.DADNode_VM();
            root.InitObjAndChildren(Core, view, true, null);
            Core.TreeRoot_DataNode = root;
            Core.SelectionChanged += CoreSelectionChanged;
        }

        public event EventHandler SelectionChanged;
        public void CoreSelectionChanged(object sender, EventArgs e)
        {
            // The base handler runs before listeners are told, and the original sender and args
            // are passed on unchanged.
            base.Core_SelectionChanged(sender, e);
            SelectionChanged?.Invoke(sender, e);
        }
    }
}
