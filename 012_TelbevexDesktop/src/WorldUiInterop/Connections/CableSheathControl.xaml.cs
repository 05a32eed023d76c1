/*
 * Opens a context menu for the connector of a cable sheath when the right mouse button is pressed.
 * The DataContext must be a DadBase_VM whose xo is an XHighLevelConn. The connector's id, subtype
 * and description are wrapped in a new XObj whose B is the Connector type value, and the menu is
 * prepared asynchronously before it is shown.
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
    /// Interaction logic for CableSheathControl.xaml
    /// </summary>
    public partial class CableSheathControl : UserControl
    {
        public CableSheathControl()
        {
            InitializeComponent();
        }

        private async void UserControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var a = this.DataContext;
            if (a is DadBase_VM)
            {
                DadBase_VM bvm = (DadBase_VM)a;
                // Any other xo, including a plain XObj, opens no menu from a sheath.
                if (bvm.xo is XHighLevelConn)
                {
                    Menu menu = new Menu(bvm);
                    var ll = (XHighLevelConn)bvm.xo;
                    XObj conn = new() { id = ll.Connector_id, B = (int)Base.DADids.Types.Connector, C = ll.Connector_idSubType, D = ll.Connector_Description };
                    await menu.PrepForPopupAsync(new List<XObj> { conn });
                    menu.IsOpen = true;
                }
            }
        }
    }
}
