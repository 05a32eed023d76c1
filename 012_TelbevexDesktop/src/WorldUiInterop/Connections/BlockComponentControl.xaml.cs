/*
 * Opens a context menu when the right mouse button is pressed on a block component whose
 * DataContext is a DadBase_VM. An xo that is an XObj goes to the menu as is. An XHighLevelConn is
 * first turned into a new XObj built from the connection's component fields. Any other DataContext
 * or xo opens nothing. In both cases the menu is prepared asynchronously, and IsOpen is set only
 * after that.
 */
using Telbevex.Base.Objects;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telbevex.Base.ViewModels.DadConnections;
using Telbevex.Base.External;

namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for BlockComponentControl.xaml
    /// </summary>
    public partial class BlockComponentControl : UserControl
    {
        public BlockComponentControl()
        {
            InitializeComponent();
        }

        private async void UserControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var a = this.DataContext;
            if (a is DadBase_VM)
            {
                DadBase_VM bvm = (DadBase_VM)a;
                Menu menu;
                if (bvm.xo is XObj)
                {
                    menu = new Menu(bvm);
                    await menu.PrepForPopupAsync(new List<XObj> { (XObj)bvm.xo });
                    menu.IsOpen = true;
                }
                else if (bvm.xo is XHighLevelConn)
                {
                    menu = new Menu(bvm);
                    var ll = (XHighLevelConn)bvm.xo;
                    // B is fixed at 9 here, while id, C and D come from the connection's
                    // Component_ fields, so the menu gets the same one-XObj list shape as the
                    // first branch.
                    XObj comp = new() { id = ll.Component_id, B = 9, C = ll.Component_idSubType, D = ll.Component_Description };
                    await menu.PrepForPopupAsync(new List<XObj> { comp });
                    menu.IsOpen = true;
                }
            }
        }
    }
}
