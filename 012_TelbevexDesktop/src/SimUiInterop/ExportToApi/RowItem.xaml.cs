using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.ExportToApi
{
    /// <summary>
    /// Interaction logic for RowItem.xaml
    /// </summary>
    public partial class RowItem : UserControl
    {
        /// <summary>
        /// Content is defined entirely in the markup.
        /// </summary>
        public RowItem()
        {
            InitializeComponent();
        }
    }
}
