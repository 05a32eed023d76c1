/*
 * Code-behind for the page header control; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting
{
    public partial class PageHeaderView : UserControl
    {
        public PageHeaderView()
        {
            InitializeComponent();
        }
    }
}
