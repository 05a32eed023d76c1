using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WorldUiInterop.ExportToApi
{
    /// <summary>
    /// Interaction logic for RowItem.xaml
    /// </summary>
    public partial class RowItem : UserControl
    {
        /// <summary>
        /// Loads the layout defined in RowItem.xaml.
        /// </summary>
        public RowItem()
        {
            InitializeComponent();
        } 
    }
}
