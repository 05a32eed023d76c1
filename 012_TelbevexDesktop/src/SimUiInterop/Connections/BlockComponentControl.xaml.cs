/*
 * Opens a context menu when a component block is right-clicked. The handler reads the SimBase_VM
 * from DataContext and turns its xo into one XObj. It waits for the menu to prepare with that
 * single-item list, then opens it. Any other DataContext or xo type shows no menu.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.External;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class BlockComponentControl : UserControl
    {
        public BlockComponentControl()
        {
            InitializeComponent();
        }

        private async void UserControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            object o = DataContext;

            if (o is SimBase_VM vm)
            {
                if (vm.xo is Telbevex.Base.External.XObj)
                {
                    var menu = new Menu(vm);
                    await menu.PrepForPopupAsync(new List<XObj>() { (XObj)vm.xo });
                    menu.IsOpen = true;
                }
                else if (vm.xo is XHighLevelConn)
                {
                    var menu = new Menu(vm);
                    XHighLevelConn conn = (XHighLevelConn)vm.xo;
                    // A connection is swapped for an XObj built from its Component fields with B
                    // set to 9, which Diagrams_VM treats as a component.
                    XObj xo1 = new XObj() { id = conn.Component_id, B = 9, C = conn.Component_idSubType, D = conn.Component_Description };
                    await menu.PrepForPopupAsync(new List<XObj>() { xo1 });
                    menu.IsOpen = true;
                }
            }
        }
    }
}
