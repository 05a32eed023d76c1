/*
 * Code-behind for a WPF row control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory
{
    public partial class SystemEventRow : UserControl
    {
        public SystemEventRow()
        {
            InitializeComponent();
        }
    }
}
