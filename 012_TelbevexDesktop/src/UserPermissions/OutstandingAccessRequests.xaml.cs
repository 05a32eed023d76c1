/*
 * Code-behind that holds no logic beyond loading the XAML-defined layout in its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.UserPermissions
{
    /// <summary>
    /// Interaction logic for OutstandingAccessRequests.xaml
    /// </summary>
    public partial class OutstandingAccessRequests : UserControl
    {
        public OutstandingAccessRequests()
        {
            InitializeComponent();
        }
    }
}
