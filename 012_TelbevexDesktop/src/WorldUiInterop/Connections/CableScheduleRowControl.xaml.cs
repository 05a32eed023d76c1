/*
 * Code-behind for a cable schedule row view; the constructor only loads the XAML layout, and this
 * code defines no event handlers or data handling of its own.
 */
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
    /// Interaction logic for CableScheduleRowControl.xaml
    /// </summary>
    public partial class CableScheduleRowControl : UserControl
    {
        public CableScheduleRowControl()
        {
            InitializeComponent();
        }
    }
}
