using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    /// <summary>
    /// Interaction logic for RelsControl.xaml
    /// </summary>
    public partial class RelsControl : UserControl
    {
        /// <summary>
        /// Content is defined entirely in the markup.
        /// </summary>
        public RelsControl()
        {
            InitializeComponent();
        }
    }
}
