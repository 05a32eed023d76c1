/*
 * Holds a project's reporting settings: a logo list, project flag checkboxes, clearing alerts,
 * emptying the recycle bin, and a user report export. InitAsync loads the flags and logos through
 * RefreshUIAsync, and only then sets _initialised. Each logo action calls
 * GeneralContext.ClearProjectLogo, reloads the logo set, changes the stored data, then clears and
 * reloads again so the list matches what was saved. Each flag checkbox goes through
 * SetProjectFlagAsync, which saves the new flag bits and puts the box back if the save fails.
 * UserReportExport writes two user report lists into one sheet, with the second list's rows placed
 * after the first.
 */
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults;
using Telbevex.Base.Exporting;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.DataLakeInterfaces;
using Telbevex.Desktop.Exporting.Logos;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.Desktop.GeneralControls.Deletions;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Deletions;
using Telbevex.L4.Toolbox.AE.Tools.Projects;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Material.Icons.WPF;
using Microsoft.Win32;
using Prism.Commands;
using System;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using static Telbevex.Base.Objects.Project;

namespace Telbevex.Desktop.ProjectControl.Configure
{
    /// <summary>
    /// Interaction logic for ReportingOptions.xaml
    /// </summary>
    public partial class ReportingOptions : UserControl
    {
        /// <summary>
        /// Set only after the first RefreshUIAsync completes, so handlers that check it ignore
        /// events raised while the controls are being filled.
        /// </summary>
        bool _initialised;

        // The project's logos.
        const long MaxLogoBytes = 2 * 1024 * 1024;
        /// <summary>
        /// The logo set most recently loaded. It is replaced on every reload, so code that needs
        /// current data reloads it rather than trusting an older copy.
        /// </summary>
        ProjectLogoSet _logoSet;

        public ReportingOptions()
        {
            InitializeComponent();
            // The click handlers cast DataContext to this type, so it must be set here before any
            // of them can run.
            this.DataContext = new ReportingOptions_VM();

            btnAddLogo.Click += OnBtnAddLogo_Click;
            btnClearAlerts.Click += OnBtnClearAlerts_Click;
            btnEmptyRecycleBin.Click += OnBtnEmptyRecycleBin_Click;
            // Both Checked and Unchecked of each box go to the same handler, so one method deals
            // with turning an option on and off.
            chkRelativeWeightFactorsEnabled.Checked += OnChkRelativeWeightFactorsEnabled_Checked;
            chkSIMApiImport.Checked += OnChkSIMApiImport_Checked;
            chkRelativeWeightFactorsEnabled.Unchecked += OnChkRelativeWeightFactorsEnabled_Checked;
            chkSIMApiImport.Unchecked += OnChkSIMApiImport_Checked;
            chkTeamsMayPullBackApproved.Checked += OnChkTeamsMayPullBackApproved_Checked;
            chkTeamsMayPullBackApproved.Unchecked += OnChkTeamsMayPullBackApproved_Checked;
            reportingStartDate.SelectedDateChanged += OnReportingStartDate_SelectedDateChanged;
        }

        public async Task InitAsync()
        {
            await RefreshUIAsync();
            _initialised = true;
        }

        private async Task RefreshUIAsync()
        {
            await RefreshLogosAsync();
            // Setting IsChecked below raises the Checked or Unchecked handlers.
            // SetProjectFlagAsync then finds the box already matches the stored bit and saves
            // nothing.
            SpecialProjectFlags projectFlags = (SpecialProjectFlags)App.CurrentScopeContainer.cap.project.C;
            chkSIMApiImport.IsChecked = projectFlags.HasFlag(SpecialProjectFlags.IsExportToDADEnabled);
            chkTeamsMayPullBackApproved.IsChecked = projectFlags.HasFlag(SpecialProjectFlags.TeamsMayPullBackApproved);
            // The export option is hidden when the project does not allow it, but its checked
            // state is still loaded above.
            if (!App.CurrentScopeContainer.cap.project.IsDadEnabled())
                chkSIMApiImport.Visibility = Visibility.Collapsed;
        }

        private async Task RefreshLogosAsync()
        {
            _logoSet = await GeneralContext.GetLogoSetAsync();
            // Null when the set has no default. No BlobFileId equals null, so no row is then
            // marked as the default.
            int? defaultId = _logoSet.Default?.BlobFileId;

            lstLogos.ItemsSource = _logoSet.Logos
                .Select(l => new LogoRow_VM(l, l.BlobFileId == defaultId, _logoSet.Blob(l.BlobFileId)))
                .ToList();
            // The "no logos" notice shows only when the list is empty.
            txtNoLogos.Visibility = _logoSet.Logos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // Add another logo - saved as a blob file.
        private async void OnBtnAddLogo_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Add logo",
                Filter = "Pictures (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp"
            };
            if (dlg.ShowDialog() != true)
                return;

            FileInfo file = new FileInfo(dlg.FileName);
            // For example, a 3,145,728-byte file is rejected, and the message shows 3,145,728 /
            // 1024 / 1024 = "3.0 MB".
            if (file.Length > MaxLogoBytes)
            {
                Display2.MessageDialog("Logo too big", $"{file.Name} is {file.Length / 1024.0 / 1024.0:0.0} MB. "
                    + "A logo can be up to 2 MB. Please make the picture smaller and try again.");
                return;
            }

            // Busy status is set only after the dialog and size check, so a cancelled or rejected
            // file never shows the busy state.
            ReportingOptions_VM vm = (ReportingOptions_VM)this.DataContext;
            vm.Update_Busy_Status(true, "Adding logo...");
            try
            {
                AttachmentFileObject_FromFileSystem file_fs =
                    new AttachmentFileObject_FromFileSystem(file.FullName, file.Name);
                // The whole file is read into memory. The same bytes are used for the picture
                // check and for the saved blob.
                byte[] bytes = File.ReadAllBytes(file_fs.filenameLong);

                // Is it really a picture?
                if (LogoImages.TryGet(new BlobFile { Contents = bytes }) == null)
                {
                    Display2.MessageDialog("Not a picture", $"{file.Name} could not be read as a picture. "
                        + "Please choose a PNG, JPG, GIF or BMP file.");
                    return;
                }

                FileAddition business = new FileAddition
                {
                    Length = bytes.Length,
                    Filename = file.Name,
                    FileExtension = file.Extension,
                    BinaryData = bytes
                };
                // A returned id of zero or less is treated as a failed save, and nothing is
                // linked.
                int blobId = await Tools.AE.WriteBlobAsync(business);
                if (blobId <= 0)
                {
                    Display.Notify("Not added", $"The logo {file.Name} could not be saved. Please try again.", Display2.Category.Error);
                    return;
                }

                // Put it at the end of the list.
                await GeneralContext.ClearProjectLogo();
                // Reloaded after clearing so NextSeq works from the logos stored now, not from an
                // older _logoSet.
                _logoSet = await GeneralContext.GetLogoSetAsync();
                // Links the new blob (idC) to the current project (idP), with the sequence taken
                // from the current logos.
                Rel_Project_LogoBlobFile seq = new Rel_Project_LogoBlobFile
                {
                    idC = blobId,
                    idP = GeneralContext.projAE.id,
                    Seq = ProjectLogoRules.NextSeq(_logoSet.Logos)
                };
                Rel made = null;
                // A thrown exception is handled the same as a null result, so both take the
                // clean-up path below.
                try
                {
                    made = await Tools.AE.CreateRelAsync(seq);
                }
                catch (Exception)
                {
                    made = null;
                }

                if (made == null)
                {
                    // The logo could not be linked to the project. Take away
                    // the file that was just saved, so none is left over.
                    await DeleteBlobQuietlyAsync(blobId);
                    Display.Notify("Not added", $"The logo {file.Name} could not be added to the project. Please try again.", Display2.Category.Error);
                    // Reloaded even on failure, so the list shows what is really stored.
                    await RefreshLogosAsync();
                    return;
                }

                await GeneralContext.ClearProjectLogo();
                await RefreshLogosAsync();
            }
            finally
            {
                // Runs on every path, including the early returns for a file that is not a picture
                // or a failed save, so busy status is always cleared.
                vm.Update_Busy_Status(false, "");
            }
        }

        // Removes a file that was saved, but whose logo could not be made.
        static async Task DeleteBlobQuietlyAsync(int blobId)
        {
            try
            {
                // Any exception is swallowed so the caller still shows its own "Not added" notice.
                await GeneralContext.Tools.Execute(
                    new CascadeDeleteTool(),
                    new CascadeDeleteInput(blobId, (int)App.CurrentRole),
                    null, true, true, false);
            }
            catch (Exception)
            {
            }
        }

        // Moves the logo to the front of the list, which makes it the default.
        private async void OnBtnMakeDefault_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row it sits in. If it is not a LogoRow_VM, nothing
            // happens.
            LogoRow_VM row = (sender as FrameworkElement)?.DataContext as LogoRow_VM;
            if (row == null)
                return;
            ReportingOptions_VM vm = (ReportingOptions_VM)this.DataContext;
            vm.Update_Busy_Status(true, "Changing the default logo...");
            try
            {
                await GeneralContext.ClearProjectLogo();
                // A fresh set is loaded so the new order is worked out from the stored sequence
                // values.
                ProjectLogoSet set = await GeneralContext.GetLogoSetAsync();
                bool allSaved = true;
                // Each (logoId, seq) pair from MakeDefault is written one at a time. The loop
                // stops at the first failure, so earlier writes stay saved and the order can be
                // partly changed.
                foreach ((int logoId, int seq) in ProjectLogoRules.MakeDefault(set.Logos, row.BlobFileId))
                {
                    AEToolResult<bool> updated = await GeneralContext.Tools.Execute(
                        new UpdateRelSeqTool(),
                        new UpdateRelSeqInput(54,
                            GeneralContext.projAE.id, logoId, seq, ToolDbTarget.AE),
                        null, false, true, false);
                    // A write counts as failed if the tool run fails or if it succeeds but returns
                    // false.
                    if (!updated.Success || !updated.Value)
                    {
                        allSaved = false;
                        break;
                    }
                }
                // The list is reloaded whether or not every write succeeded, which is why the
                // error message says it shows the saved order.
                await GeneralContext.ClearProjectLogo();
                await RefreshLogosAsync();
                if (!allSaved)
                    Display.Notify("Not saved", $"{row.Name} could not be made the default logo. "
                        + "The list shows the order that was saved. Please try again.", Display2.Category.Error);
            }
            finally
            {
                vm.Update_Busy_Status(false, "");
            }
        }

        // Remove a logo - after asking, naming the folders that use it.
        private async void OnBtnRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            LogoRow_VM row = (sender as FrameworkElement)?.DataContext as LogoRow_VM;
            if (row == null)
                return;

            await GeneralContext.ClearProjectLogo();
            _logoSet = await GeneralContext.GetLogoSetAsync();
            // The folders that use this logo are looked up in the freshly loaded set, so the
            // question names current uses.
            IReadOnlyList<string> usedIn = _logoSet.FoldersUsing(row.BlobFileId);
            string question = ProjectLogoRules.RemoveQuestion(row.Name, usedIn);
            // Any answer other than Yes cancels the removal.
            if (Display2.QuestionDialog("Remove logo", question) != MessageBoxResult.Yes)
                return;
            CascadeDeletePreview.Target target = new CascadeDeletePreview.Target(
                row.BlobFileId, (int)App.CurrentRole, "BlobFile", $"Project logo {row.Name}");
            // CascadeDeletePreview asks a second time and does the delete. A false result, whether
            // declined or failed, stops here with no refresh.
            bool deleted = await CascadeDeletePreview.ConfirmAndDeleteAsync(new[] { target });
            if (!deleted)
                return;

            // Take away any links to the file that are left over. Not
            // treated as an error if they have already gone.
            try
            {
                await Tools.AE.DeleteRelMatchesAsync(
                    129, 0, 0, 0, row.BlobFileId);
            }
            catch (Exception)
            {
            }

            // Cleared and reloaded so the removed logo leaves the list.
            await GeneralContext.ClearProjectLogo();
            await RefreshLogosAsync();
        }

        private async void OnBtnClearAlerts_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation and all the work happen in the view model.
            await((ReportingOptions_VM)this.DataContext).ClearAlerts();
        }

        private async void OnBtnEmptyRecycleBin_Click(object sender, RoutedEventArgs e)
        {
            ReportingOptions_VM vm = (ReportingOptions_VM)this.DataContext;
            // The view model gets its header first and is passed to the tool run. The whole
            // control is disabled until the run ends.
            vm.ProgressHeader = $"Deleting";
            this.IsEnabled = false;
            try
            {
                AEToolResult<int> result = await GeneralContext.Tools.Execute(new DeleteMarkedActivitiesTool(), new DeleteMarkedActivitiesInput(false), vm, false, false, false);
                // A success notice is shown only when the run succeeds. A failed result shows
                // nothing here.
                if (result.Success)
                    Display.Notify("Success", "Successfully deleted activities that were marked for deletion.", Display2.Category.Success);
            }
            finally
            {
                // Re-enabled in finally, so an exception from the tool run does not leave the
                // control disabled.
                this.IsEnabled = true;
            }
        }

        private void OnChkRelativeWeightFactorsEnabled_Checked(object sender, RoutedEventArgs e)
        {

        }
        private async void OnChkSIMApiImport_Checked(object sender, RoutedEventArgs e)
        {
            // Also reached through Unchecked, and when the box is set in code during refresh or on
            // revert.
            await SetProjectFlagAsync(chkSIMApiImport, SpecialProjectFlags.IsExportToDADEnabled);
        }

        private async void OnChkTeamsMayPullBackApproved_Checked(object sender, RoutedEventArgs e)
        {
            await SetProjectFlagAsync(chkTeamsMayPullBackApproved, SpecialProjectFlags.TeamsMayPullBackApproved);
        }
        
        /// <summary>
        /// Saves one flag bit to match the checkbox. The new value is the stored value with the bit
        /// set or cleared, and the local project.C changes only after the save succeeds.
        /// </summary>
        private async Task SetProjectFlagAsync(CheckBox box, SpecialProjectFlags flag)
        {
            Project project = GeneralContext.proj;
            if (project == null)
                return;
            SpecialProjectFlags current = (SpecialProjectFlags)project.C;
            bool wanted = (box.IsChecked == true);
            // Returns without saving when the box already matches the stored bit. This makes
            // IsChecked changes made in code, during refresh or by the revert below, do nothing.
            if (wanted == current.HasFlag(flag))
                return;
            // Example: current = A|B, flag = B, box unchecked gives current & ~B = A. Box checked
            // with current = A gives A|B.
            int newValue = wanted ? (int)(current | flag) : (int)(current & ~flag);
            SpecialProjectFlags newFlags = (SpecialProjectFlags)newValue;
            bool saved = await Tools.Telbevex.UpdateCAsync(project.id, (int)newFlags);
            if (saved)
            {
                project.C = (int)newFlags;
            }
            else
            {
                // Putting the box back raises its handler again. project.C was not changed, so the
                // check above then finds nothing to save.
                box.IsChecked = !wanted;
                Display.Notify("Not saved", $"The option \"{box.Content}\" could not be saved. Please try again.", Display2.Category.Error);
            }
        }

        private async void OnReportingStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes raised before InitAsync finishes are ignored.
            if (!_initialised)
                return;
        }
    }
    
    public class ReportingOptions_VM : Base_VM
    {
        public ReportingOptions_VM()
        {
            // The view model starts enabled.
            this.IsEnabled = true;
        }

        public async Task ClearAlerts()
        {
            // Nothing is done unless the user answers Yes.
            if (Display2.QuestionDialog("Are you sure?", "Are you sure you wish to clear all activity alerts for this project?") != MessageBoxResult.Yes)
                return;
            try
            {
                this.ProgressHeader = "Clearing Alerts";
                this.ProgressIsIndeterminate = true;
                Update_Busy_Status(true, $"Finding activities with alerts...");
                List<ActivityInstance> aisWithAlerts = await Tools.AE.GetActivitiesWithAlertsAsync();
                // A null list ends the work here and clears busy status, with no notice shown.
                if (aisWithAlerts == null) { Update_Busy_Status(false, ""); return; }
                // A failure while clearing is reported there with the exception message, and the
                // success notice is then not shown.
                if (await ClearActivityAlert.ClearForActivities(this, aisWithAlerts, ""))
                    Display.Notify("Success", "Successfully cleared all activity alerts.", Display2.Category.Success);
            }
            catch(Exception ex)
            {
                // Any exception thrown while finding or clearing alerts is shown with its message.
                Display.Notify("Error", "Error clearing activity alerts. " + ex.Message, Display2.Category.Error);
            }
        }
    }

    /// <summary>
    /// Builds a spreadsheet of project users from two report queries and saves it. Column order
    /// follows UserReportHeaders.
    /// </summary>
    public static class UserReportExport
    {
        static readonly string[] UserReportHeaders = { "User", "Last Logged In", "Team", "Status", "Role", "Email", "Version", "Device" };

        public static async Task ExportAsync()
        {
            // The report is fetched twice, with arguments 1 and 2, and both lists go into the same
            // sheet.
            List<spProjectUserReport_Row> proj_users = await Tools.Telbevex.GetProjectUserReportAsync(1);
            List<spProjectUserReport_Row> team_users = await Tools.Telbevex.GetProjectUserReportAsync(2);
            using XlsxWorkbook wb = new XlsxWorkbook();
            await PopulateSheetAsync(proj_users, team_users, wb.AddSheet("Export"));
            wb.Save("", true);
        }

        static async Task PopulateSheetAsync(List<spProjectUserReport_Row> proj_rows, List<spProjectUserReport_Row> team_rows, XlsxSheet ws)
        {
            for (int h = 0; h < UserReportHeaders.Length; h++)
            {
                ws.SetHeader(h, UserReportHeaders[h]);
            }
            // Project rows start at row index 1, and team rows follow directly. For example, 3
            // project rows fill rows 1 to 3 and team rows start at row 4.
            await AddRowsAsync(proj_rows, ws, 1);
            await AddRowsAsync(team_rows, ws, 1 + proj_rows.Count);
        }

        static async Task AddRowsAsync(List<spProjectUserReport_Row> rows, XlsxSheet ws, int rowOffset)
        {
            int columnCount = UserReportHeaders.Length;
            int r = rowOffset;
            foreach (spProjectUserReport_Row row in rows)
            {
                // c runs from 1 to the header count, and each value is written to column c - 1, so
                // it lines up with the header set for that index.
                for (int c = 1; c <= columnCount; c++)
                {
                    object v = "";
                    try
                    {
                        switch (c)
                        {
                            case 1:
                                v = row.d;   // Name
                                break;
                            case 2:
                                // Only the date part is kept. A user with no login date gets the
                                // text "(never)" instead.
                                v = row.LastLoggedIn.HasValue ? row.LastLoggedIn.Value.Date : (object)$"(never)";   
                                break;
                            case 3:
                                v = row.Team?.ToString();   // Team Status
                                break;
                            case 4:
                                v = row.Status?.ToString();   // User Status
                                break;
                            case 5:
                                v = row.Role?.ToString();   // Display Role
                                break;
                            case 6:
                                v = row.Email?.ToString();   // Email
                                break;
                            case 7:
                                v = UserReportRules.ClientVersion(row.AppInfo, row.Version);   // Version
                                break;
                            case 8:
                                v = UserReportRules.Device(row.Version);   // Device
                                break;
                            default:
                                v = "";
                                break;
                        }
                        // An exception while reading a value is written into that cell as its
                        // message. The export then goes on with the next cell, so one bad value
                        // does not stop it.
                        ws.Set(r, c - 1, v);
                    }
                    catch (Exception ex)
                    {
                        ws.Set(r, c - 1, ex.Message);
                    }
                }
                r++;
            }
            await Task.CompletedTask;
        }
    }
}
