/*
 * Code-behind for a Grid-derived control in the relationships area; its visual content is built
 * from the paired XAML by InitializeComponent in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    public partial class LayerLinksControl2 : Grid
    {
        public LayerLinksControl2()
        {
            InitializeComponent();
        }

        public void AutoSizeAllColumns()
        {
        }

        public void ContextIdleCall(ItemsControl itemsPanel)
        {
        }
    }
}
