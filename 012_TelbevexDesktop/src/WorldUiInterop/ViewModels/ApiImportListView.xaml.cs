/*
 * Code-behind for the ApiImportListView user control; its constructor only builds the XAML-defined
 * component tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WorldUiInterop.ViewModels
{
    /// <summary>
    /// Interaction logic for ApiImportListView.xaml
    /// </summary>
    public partial class ApiImportListView : UserControl
    {
        public ApiImportListView()
        {
            InitializeComponent();
        }
    }
}
