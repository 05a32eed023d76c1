using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Sim;
using Telbevex.Desktop.SimUiInterop.ViewModels;
using Telbevex.WpfInterop.UI_Controller;
using System.Windows;
using System.Windows.Controls;
using GridViewExtension_NET8;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.MultiSelectInterop;
using Telbevex.Desktop.DataModel;
using Telbevex.Ext.ADO;
using Telbevex.Desktop.AppDefaults;
using Telbevex.Theme;
using Telbevex.Desktop.ProjectTreeInterop.ViewModels;
using Telbevex.Global;
using System.Security.Policy;
using Telbevex.WpfInterop.CommonDialog_OpenSaveAsAndFolder;
using Telbevex.Base.External;
using Telbevex.Desktop.DiskImage;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.TrafficRouter.DataLake;
using Telbevex.Desktop.CrossCutting;
using Telbevex.Base.Enums;
using Telbevex.Base.Helpers;
using Telbevex.Ext.ADO.Desktop;
using System.Windows.Threading;
using Telbevex.WpfInterop.Globals;
using System.Runtime.CompilerServices;
using static Telbevex.WpfInterop.UI_Controller.UI_DialogChip;
using System.Windows.Media.Animation;
using Telbevex.WpfInterop.GridViewSorter;
using RainbowConsole;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Newtonsoft.Json.Linq;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.Desktop.Setting;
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
        /// This is the code-behind for the list view. It holds no logic beyond loading the XAML, so
        /// the rows and their data come entirely from outside this class.
        /// </summary>
        public ApiImportListView()
        {
            InitializeComponent();
        }
    }
}
