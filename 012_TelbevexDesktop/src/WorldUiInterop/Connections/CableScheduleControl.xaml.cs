/*
 * Code-behind for the connector wiring schedule; it only loads its XAML, and DiagramControl
 * creates one with a CableWiring_VM, built from the diagram object, its connection points and its
 * wiring, as DataContext.
 */
using Telbevex.Base.Objects;
using Telbevex.UI.Core.ActivityDetails.External;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telbevex.Base.ViewModels.DadConnections;
using Telbevex.Base.External;
using System.Net.Http.Headers;

namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for CableScheduleControl.xaml
    /// </summary>
    public partial class CableScheduleControl : UserControl
    {
        public CableScheduleControl()
        {
            InitializeComponent();
        }
    }
}
