/*
 * Settings dialog that hosts the app-settings, link-configuration and working-directory controls,
 * plus a debug tab when its feature flag allows it. The caller must await Init after construction,
 * which records the auth method and working directory used as the baseline. OK saves the child
 * controls, then compares the persisted values with that baseline, and a change restarts the main
 * window's configuration. The dark-theme checkbox applies its theme at once and is not undone by
 * Cancel.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Desktop;
using Telbevex.Desktop.Features;
using Telbevex.Desktop.Themes;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.MainInterface
{
    public partial class SettingsWindow : CustomChromeWindow
    {
        private bool _initializingTheme;
        private PipelineBase.AuthMethods _initialAuthMethod;
        private string _initialWorkingDir;

        public SettingsWindow()
        {
            InitializeComponent();
            btnCancel.Click += OnBtnCancel_Click;
            btnOK.Click += OnBtnOK_Click;

            _initializingTheme = true;
            chkDarkTheme.IsChecked = ThemeManager.Current == AppTheme.Dark;
            _initializingTheme = false;

            chkDarkTheme.Checked += OnDarkThemeToggled;
            chkDarkTheme.Unchecked += OnDarkThemeToggled;

            if (FeatureFlagAccess.IsDebugTabAvailable)
            {
                tiDebugFeatures.Visibility = Visibility.Visible;
                debugFeatures.Init();
            }
        }

        private void OnDarkThemeToggled(object sender, RoutedEventArgs e)
        {
            // Ignores toggles while the checkbox is being set to the current theme.
            if (_initializingTheme) return;
            ThemeManager.Apply(chkDarkTheme.IsChecked == true ? AppTheme.Dark : AppTheme.Light, true);
        }

        /// <summary>
        /// OK compares against the values recorded here, so this must complete before the user can
        /// press OK.
        /// </summary>
        public async Task Init(PipelineBase.AuthMethods authMethod)
        {
            _initialAuthMethod = authMethod;
            _initialWorkingDir = Properties.Settings.Default.CustomWorkingDir;
            appSettings.Init(authMethod);
            await linkConfig.Init();
            workingDir.Init();
        }

        private void CloseWindow()
        {
            this.Close();
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
        private async void OnBtnOK_Click(object sender, RoutedEventArgs e)
        {
            // settings save
            await appSettings.Save();
            await workingDir.Save();

            var s = Properties.Settings.Default;
            // Read after both Save calls, so these are the values just persisted by the child
            // controls.
            var newAuthMethod = (PipelineBase.AuthMethods)s.AppConfig;
            // For example, with the same auth method but the working directory changed from
            // "C:\Work" to "D:\Work", this is true and triggers the restart path.
            bool changed = newAuthMethod != _initialAuthMethod || s.CustomWorkingDir != _initialWorkingDir;
            if (changed)
            {
                Display2.MessageDialog("Success", "Settings saved successfully, ActivityExchange will now restart.");
                var mainWindow = (MainDesktopWindow)Application.Current.MainWindow;
                // Switches the main window to the newly saved auth method.
                await mainWindow.SwitchConfig(newAuthMethod);
            }

            // The window closes whether or not settings changed, after any configuration switch
            // has finished.
            this.CloseWindow();
        }
    }
}
