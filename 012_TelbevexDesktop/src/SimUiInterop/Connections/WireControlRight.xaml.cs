/*
 * Code-behind for a wire connection control that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for WireControlRight.xaml
    /// </summary>
    public partial class WireControlRight : UserControl
    {
        public WireControlRight()
        {
            InitializeComponent();
        }

    }
}
