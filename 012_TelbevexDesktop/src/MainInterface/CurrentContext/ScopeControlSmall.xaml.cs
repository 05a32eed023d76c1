/*
 * Code-behind for the compact scope control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.CurrentContext
{
    public partial class ScopeControlSmall : UserControl
    {
        public ScopeControlSmall()
        {
            InitializeComponent();
        }
    }
}
