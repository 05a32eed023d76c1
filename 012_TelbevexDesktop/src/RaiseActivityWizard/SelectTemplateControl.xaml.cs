/*
 * Code-behind for the template page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public partial class SelectTemplateControl : UserControl
    {
        public SelectTemplateControl()
        {
            InitializeComponent();
        }
    }
}
