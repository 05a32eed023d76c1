/*
 * Project access tab: shows the project's activation code and user list, and exports a user report
 * to Excel. Init must run before the export, because the export casts DataContext to the user list
 * view model that Init sets.
 */
using System.Windows.Controls;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.UserList;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List.UserList;
using System;

namespace Telbevex.Desktop.ProjectControl.Configure
{
    public partial class ProjectAccess : UserControl
    {
        public ProjectAccess()
        {
            InitializeComponent();
            btnExportProjUsers.Click += BtnExportProjUsers_Click;
        }

        public void Init(Project proj)
        {
            txtActivationCode.MaxLength = 10;
            // The code comes from the project's system data record 0; with no record the box is
            // empty and the no-code notice appears.
            txtActivationCode.Text = proj.GetSystemDataRec(0)?.vString() ?? "";
            txtNoCode.Visibility = txtActivationCode.Text.Length == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            UserList_VM vm = new(usersControl.GetListView(), proj, false, true);
            vm.Init();
            DataContext = vm;
        }

        async void BtnExportProjUsers_Click(object sender, System.Windows.RoutedEventArgs e) { await ExportUserReport(); }

        public async Task ExportUserReport()
        {
            UserList_VM vm = (UserList_VM)DataContext;
            try
            {
                vm.Update_Busy_Status(true, "Exporting to Excel...");
                await UserReportExport.ExportAsync();
            }
            catch (Exception ex)
            {
                Display.Notify("Error exporting user report.", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // The busy state is cleared in finally, so it ends whether the export succeeds or
                // fails.
                vm.Update_Busy_Status(false, "");
            }
        }
    }
}
