/*
 * Code-behind for a left-side wire view that only loads its XAML; DiagramControl gives each one a
 * DadWire_VM holding its column, span, row and size group.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telbevex.Base.ViewModels.DadConnections;
using Telbevex.Base.External;

namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for WireControlLeft.xaml
    /// </summary>
    public partial class WireControlLeft : UserControl
    {
        public WireControlLeft()
        {
            InitializeComponent();
        }
    }
}
