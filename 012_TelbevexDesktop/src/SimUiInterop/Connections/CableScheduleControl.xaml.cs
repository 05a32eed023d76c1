/*
 * Loads the control's XAML; DiagramControl hosts it for connector wiring schedules.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class CableScheduleControl : UserControl
    {
        public CableScheduleControl()
        {
            InitializeComponent();
        }
    }
}
