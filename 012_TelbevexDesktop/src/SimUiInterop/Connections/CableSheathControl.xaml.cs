/*
 * Opens a context menu when a cable sheath is right-clicked, but only when the DataContext's xo is
 * an XHighLevelConn. The menu is opened once its preparation has finished.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.External;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class CableSheathControl : UserControl
    {
        public CableSheathControl()
        {
            InitializeComponent();
        }

        private async void UserControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            object o = DataContext;

            if (o is SimBase_VM vm)
            {
                if (vm.xo is XHighLevelConn)
                {
                    var menu = new Menu(vm);
                    XHighLevelConn conn = (XHighLevelConn)vm.xo;
                    // Describes the connection's connector as an XObj with B set to 10, which
                    // Diagrams_VM treats as a connector.
                    XObj xo1 = new XObj() { id = conn.Connector_id, B = 10, C = conn.Connector_idSubType, D = conn.Connector_Description };
                    await menu.PrepForPopupAsync(new List<XObj>() { xo1 });
                    menu.IsOpen = true;
                }
            }
        }
    }
}
