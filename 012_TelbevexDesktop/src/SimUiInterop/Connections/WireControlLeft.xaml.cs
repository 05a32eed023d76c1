using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class WireControlLeft : UserControl
    {
        /// <summary>
        /// Left-side wire control; its DataContext is a SimWire_VM that carries its grid placement.
        /// </summary>
        public WireControlLeft()
        {
            InitializeComponent();
        }
    }
}
