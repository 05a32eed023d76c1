/*
 * Code-behind for the connector block diagram; it only loads its XAML, and DiagramControl creates
 * it with a DadCableBlockDiagram_VM, built from the diagram object and its block, as DataContext.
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
    /// Interaction logic for CableBlockControl.xaml
    /// </summary>
    public partial class CableBlockControl : UserControl
    {
        public CableBlockControl()
        {
            InitializeComponent();
        }
    }
}
