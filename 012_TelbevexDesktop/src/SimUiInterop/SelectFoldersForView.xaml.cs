/*
 * Shows a folder tree for a view and re-raises its selection changes. InitAsync builds the view
 * model, makes it the DataContext and loads the root's children on the application dispatcher.
 * GetSelection casts DataContext, so it needs InitAsync to have run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


using Telbevex.Base.External;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Desktop.DesktopTreeMVVM.DAD;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.SimUiInterop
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
            // The handler is attached before the view model becomes the DataContext, and the
            // children are loaded only after binding is set.
            SelectFoldersForView_VM vm = new SelectFoldersForView_VM(context, layer_id, view);
            vm.SelectionChanged += Vm_SelectionChanged;
            this.DataContext = vm;
            await vm.Core.TreeRoot_DataNode.LoadChildren(vm.Core, Application.Current.Dispatcher);
        }

        public List<Base.Objects.Obj> GetSelection()
        {
            return ((SelectFoldersForView_VM)DataContext)._selecteds;
        }

        private void Vm_SelectionChanged(object sender, EventArgs e)
        {
            // Re-raised with this control as sender and null arguments.
            this.SelectionChanged?.Invoke(this, null);
        }
    }
}
