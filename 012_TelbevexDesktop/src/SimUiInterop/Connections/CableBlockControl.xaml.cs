/*
 * Loads the control's XAML; DiagramControl hosts it for connector block diagrams.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class CableBlockControl : UserControl
    {
        public CableBlockControl()
        {
            InitializeComponent();
        }
    }
}
