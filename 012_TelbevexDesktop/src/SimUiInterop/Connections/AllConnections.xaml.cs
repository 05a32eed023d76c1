/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections {
    public partial class AllConnections : UserControl {
        public AllConnections() {
            InitializeComponent();
        }
    }
}
