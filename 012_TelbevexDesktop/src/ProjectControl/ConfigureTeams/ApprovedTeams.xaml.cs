/*
 * Two team screens. ApprovedTeams makes a Teams_VM for the given cap its DataContext and starts
 * the model's refresh. SetTeamColorWindow is a colour dialog: the caller sets the starting colour
 * with Init, shows the dialog, and reads GetSelectedColorValue when the result is true.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.WpfInterop;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.Desktop.ProjectControl.ConfigureTeams
{
    /// <summary>
    /// Interaction logic for ApprovedTeams.xaml
    /// </summary>
    public partial class ApprovedTeams : UserControl
    {
        public ApprovedTeams()
        {
            InitializeComponent();
        }
        public async Task Init(ClientAssetProject cap)
        {
            Teams_VM vm = new Teams_VM(cap);
            this.DataContext = vm;
            vm.RefreshAsync();
        }
    }
}

namespace Telbevex.Desktop.ProjectControl.ConfigureTeams
{
    /// <summary>
    /// Interaction logic for SetTeamColorWindow.xaml
    /// </summary>
    public partial class SetTeamColorWindow : CustomChromeLibrary.CustomChromeWindow
    {
        public SetTeamColorWindow()
        {
            // Owned by the application's main window, so the dialog stays attached to it.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public void Init(System.Windows.Media.Color selected_color)
        {
            this.color_picker.SelectedColor = selected_color;
        }

        public System.Windows.Media.Color GetSelectedColorValue()
        {
            return this.color_picker.SelectedColor;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes the window, and ShowDialog returns this value to
            // the caller.
            this.DialogResult = false;
        }


        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
