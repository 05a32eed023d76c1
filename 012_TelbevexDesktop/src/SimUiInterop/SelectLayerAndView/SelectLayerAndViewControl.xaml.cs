/*
 * Code-behind for a UserControl whose content is defined in its paired XAML and loaded when the
 * control is constructed.
 */
using System.Windows.Controls;
using Telbevex.WpfInterop.Tree;


namespace Telbevex.Desktop.SimUiInterop.SelectLayerAndView
{
    public partial class SelectLayerAndViewControl : UserControl
    {
        public SelectLayerAndViewControl()
        {
            InitializeComponent();
        }
    }
}
