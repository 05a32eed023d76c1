/*
 * Code-behind for a toolbar user control with a working pill and its flyout, plus buttons for
 * scope selection, role-based configuration, a user menu, an about box and online support. The
 * constructor wires the user-menu click, starts the spinner rotation, and closes the flyout once
 * the shared change-set job monitor has no jobs left. The two pill handlers below keep the pill's
 * checked state and the flyout's open state in step.
 */
using Telbevex.Base;
using Telbevex.Desktop.MainInterface.About;
using Telbevex.Desktop.RaiseActivityTab;
using Telbevex.WpfInterop;
using CustomChromeLibrary; // ModalDialog
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Telbevex.Desktop.MainInterface
{
    /// <summary>
    /// Interaction logic for MainDesktopToolbar2.xaml
    /// </summary>
    public partial class MainDesktopToolbar2 : System.Windows.Controls.UserControl
    {
        public MainDesktopToolbar2()
        {
            InitializeComponent();

            btnUserMenu.Click += OnBtnUserMenu_Click;

            // Rotates 0 to 360 degrees every 1.2 seconds and repeats forever from construction on.
            var spin = new System.Windows.Media.Animation.DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever };
            pillSpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spin);

            // Close the working flyout whenever every job has finished.
            App.ChangeSetJobs.Changed += (s, e) =>
            {
                if (App.ChangeSetJobs.Jobs.Count == 0) this.WorkingFlyout.IsOpen = false;
            };
        }

        private void OnWorkingPill_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true opens the flyout.
            WorkingFlyout.IsOpen = btnWorkingPill.IsChecked == true;
        }

        private void OnWorkingFlyout_Closed(object sender, EventArgs e)
        {
            // Unchecks the pill however the flyout was closed, so the next click opens it rather
            // than unchecking a stale pill.
            btnWorkingPill.IsChecked = false;
        }

        private void OnBtnAppScope_Click(object sender, RoutedEventArgs e)
        {
            ((MainDesktopWindow)Application.Current.MainWindow).OpenProjectSelection(false);
        }

        private async void OnBtnConfigureWorkspace_Click(object sender, RoutedEventArgs e)
        {
            // Only PCA and TLA get a dialog; other roles go straight to the refresh. A failure to
            // show the dialog becomes an error notification.
            switch (App.CurrentRole)
            {
                case TelbevexConstants.TelbevexRoles.PCA:
                    try { ModalDialog.Show(new Desktop.ProjectControl.Configure.ConfigureProject { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner }); }
                    catch (Exception ex) { Display.Notify("Error", ex.Message, Display2.Category.Error); }
                    break;
                case TelbevexConstants.TelbevexRoles.TLA:
                    try { ModalDialog.Show(new Desktop.TeamLeader.Configure.ConfigureTeam { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner }); }
                    catch (Exception ex) { Display.Notify("Error", ex.Message, Display2.Category.Error); }
                    break;
            }
            // Runs for every role, with no auth error, and only when the data context is the
            // toolbar view-model.
            if (this.DataContext is MainDesktopToolbar3_VM vm)
                await vm.RefreshToolbar(Dispatcher, null);
        }

        private async void OnBtnUserMenu_Click(object sender, RoutedEventArgs e)
        {
            UserMenu cm = new UserMenu();
            await cm.PrepForPopupAsync(new List<Base.Objects.Obj>());
            cm.IsOpen = true;
        }

        private void OnBtnAbout_Click(object sender, RoutedEventArgs e)
        {
            ModalDialog.Show(new AboutWindow
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                DataContext = new About_VM()
            });
        }

        private void OnBtnOnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes the shell open the address in its default handler instead of
            // running it as an executable.
            Process.Start(new ProcessStartInfo("https://helpdesk.example/Support/V2")
            { UseShellExecute = true });
        }
    }
}
