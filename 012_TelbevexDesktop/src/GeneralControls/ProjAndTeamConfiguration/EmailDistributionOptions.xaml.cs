/*
 * Hosts the email settings of the current project or team: subscriptions for raising activities
 * and for updating them, the footer text and the extra email attributes. The constructor shows the
 * on-premises grid or the cloud grid from the project's IsOnPremises flag, and Init loads nothing
 * for on-premises projects. Init and Save walk the same parts in the same order, with each part's
 * view model held as the DataContext of its sub-control. The shared busy status stays set until
 * the finally block clears it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.UI.Core.Toolsets;
using Base = Telbevex.Base;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public partial class EmailDistributionOptions
    {
        private EmailDistributionOptions_VM _vm = new EmailDistributionOptions_VM();
        public EmailDistributionOptions()
        {
            InitializeComponent();

            DataContext = _vm;

            this.btnSave.Click += this.BtnSave_Click;

            var flags = (Base.Objects.Project.SpecialProjectFlags)App.CurrentScopeContainer.cap.project!.C;
            if (flags.HasFlag(Base.Objects.Project.SpecialProjectFlags.IsOnPremises))
            {
                this.grdCloud.Visibility = Visibility.Collapsed;
                this.grdOnPrem.Visibility = Visibility.Visible;
            }
            else
            {
                this.grdCloud.Visibility = Visibility.Visible;
                this.grdOnPrem.Visibility = Visibility.Collapsed;
            }
        }

        public async Task Init()
        {
            var flags = (Base.Objects.Project.SpecialProjectFlags)App.CurrentScopeContainer.cap.project!.C;
            if (flags.HasFlag(Base.Objects.Project.SpecialProjectFlags.IsOnPremises)) { return; }

            try
            {
                // Errors from any part are shown as one notification; parts loaded before the
                // failure keep their data.
                this._vm.Update_Busy_Status(true, "Loading email settings...");
                this._vm.ProgressHeader = "Loading";

                int idTelbevex = App.CurrentScopeContainer.GetProj_or_teamTelbevex().id;
                int idAE = App.CurrentScopeContainer.GetProj_or_teamAE().id;

                var vm = new EmailSubscriptions_VM(Base.Rel.Rel_Email_Parent_User.enAlertType.RaisingAnActivity, idTelbevex, idAE);
                this.raising.DataContext = vm;
                await vm.Refresh();

                var vm_status = new EmailSubscriptions_VM(Base.Rel.Rel_Email_Parent_User.enAlertType.UpdatingActivities, idTelbevex, idAE);
                this.statuschanged.DataContext = vm_status;
                await vm_status.Refresh();

                // The footer view model is created before the attributes list because its
                // proj_or_teamAE is the node the list loads from and saves to.
                var additional_vm = new EmailFooter_VM(App.CurrentScopeContainer.GetProj_or_teamAE());
                this.footer.DataContext = additional_vm;
                await additional_vm.InitAsync();

                await this.additional.InitAsync(additional_vm.proj_or_teamAE);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                this._vm.Update_Busy_Status(false, "");
            }
        }

        private async Task Save()
        {
            try
            {
                this._vm.Update_Busy_Status(true, "Saving email settings...");
                this._vm.ProgressHeader = "Saving";

                var vm_raising = (EmailSubscriptions_VM)this.raising.DataContext;
                // A sub-control with no view model set is skipped rather than saved.
                if (vm_raising != null) { await vm_raising.Save(); }

                var vm_statuschanged = (EmailSubscriptions_VM)this.statuschanged.DataContext;
                if (vm_statuschanged != null) { await vm_statuschanged.Save(); }

                var additional_vm = (EmailFooter_VM)this.footer.DataContext;
                await additional_vm.SaveFooter();

                // Saves the attribute links against the same node the footer belongs to.
                await this.additional.Save(additional_vm.proj_or_teamAE);

                Display.Notify("Success", "Email options saved successfully.", Telbevex.WpfInterop.Display2.Category.Info);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                this._vm.Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// An event handler has to be async void; Save catches its own exceptions, so none escape
        /// the handler.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            await this.Save();
        }
    }
}
