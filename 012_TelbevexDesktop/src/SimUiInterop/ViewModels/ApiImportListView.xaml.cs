/*
 * Code-behind for a WPF user control whose layout is defined in its XAML. The only logic here is
 * the constructor, which builds that layout.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.SimUiInterop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Telbevex.WpfInterop;
using Telbevex.Ext.ADO;
using System.Security.Policy;
using Telbevex.Base.External;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.Base.Helpers;
using System.Windows.Threading;
using Telbevex.WpfInterop.Globals;
using System.Runtime.CompilerServices;
using static Telbevex.WpfInterop.UI_Controller.UI_DialogChip;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Newtonsoft.Json.Linq;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.DataLakeInterfaces;
using System.Windows.Controls.Primitives;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Exporting;
using static Telbevex.Desktop.ActivityDetails.ActivityHistory.UserDefinedFieldDetails;
using Telbevex.Desktop.ClientSpecificSpecials.JalnoVik;
using Telbevex.Desktop.ActivityDetails.ActivityHistory;

namespace Telbevex.Desktop.SimUiInterop.ViewModels
{
    public partial class ApiImportListView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the controls declared in the XAML. It must run before any
        /// named element from that markup is used, and nothing else is set up here.
        /// </summary>
        public ApiImportListView()
        {
            InitializeComponent();
        }
    }
}
