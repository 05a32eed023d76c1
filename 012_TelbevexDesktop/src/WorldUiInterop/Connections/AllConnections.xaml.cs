using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Text.Json.Serialization;
using LiveChartsCore.SkiaSharpView.Painting.Effects;

using Telbevex.Desktop.WorldUiInterop.ViewModels;


namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for AllConnections.xaml
    /// </summary>
    public partial class AllConnections : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the markup, which lists the diagrams of its Diagrams_VM, each
        /// drawn by a DiagramControl.
        /// </summary>
        public AllConnections()
        {
            InitializeComponent();
        }
    }
}
