/*
 * Code-behind whose constructor only loads the control's XAML layout and nothing else.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class CableScheduleRowControl : UserControl
    {
        public CableScheduleRowControl()
        {
            InitializeComponent();
        }
    }
}
