/*
 * Code-behind for a Grid-derived control whose layout comes entirely from its paired XAML, loaded
 * by InitializeComponent when the control is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace Telbevex.Desktop.SimUiInterop.Relationships
{
    public partial class LayerLinksGridControl : Grid
    {
        public const double GRPBOX_HEIGHT = 75d;

        public LayerLinksGridControl()
        {
            InitializeComponent();
        }
    }
}
