/*
 * Code-behind for another WPF row control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory
{
    public partial class UserEventRow : UserControl
    {
        public UserEventRow()
        {
            InitializeComponent();
        }
    }
}
