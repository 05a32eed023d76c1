using System.Windows;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Desktop.Features;
using Telbevex.Desktop.Properties;
using CustomChromeLibrary;

namespace Telbevex.Desktop.MainInterface
{
    /// <summary>
    /// Asks, on a debug launch, which backend to talk to. The third option is demo mode.
    /// </summary>
    public partial class DebugEnvironmentChooserWindow : CustomChromeWindow
    {
        private const string DemoChoice = "Demo";

        public DebugEnvironmentChooserWindow()
        {
            InitializeComponent();
            // These only label the buttons; the backend that is actually used comes from
            // ApiEnvironment.Target.
            txtDevUrl.Text  = "https://192.168.50.10:8443/";
            txtProdUrl.Text = "https://api-prod.example/";

            //#### remembered across runs, so a developer who always wants the same answer ###
            //####  can press Enter and move on.                                            ###
            string last = Properties.Settings.Default.DebugApiEnvironment;
            if (last == DemoChoice)
            {
                btnDemo.IsDefault = true;
                txtLastUsed.Text = "Press Enter for Demo (last used). Release builds always use the compile-time default;"
                                 + " start them with --demo for Demo mode.";
            }
            else if ((last == "Production" ? ApiEnvironment.Env.Production
                      : last == "DevServer" ? ApiEnvironment.Env.DevServer
                      : ApiEnvironment.Target) == ApiEnvironment.Env.Production)
            {
                btnProd.IsDefault = true;
                txtLastUsed.Text = "Press Enter for Production (last used). Release builds always use the compile-time default.";
            }
            else
            {
                btnDev.IsDefault = true;
                txtLastUsed.Text = "Press Enter for the dev server (last used). Release builds always use the compile-time default.";
            }
        }

        private void OnDev_Click(object sender, RoutedEventArgs e)  => Choose(ApiEnvironment.Env.DevServer);
        private void OnProd_Click(object sender, RoutedEventArgs e) => Choose(ApiEnvironment.Env.Production);

        private void OnDemo_Click(object sender, RoutedEventArgs e)
        {
            // Demo mode talks to the dev server, but it is stored under its own name so that it
            // becomes the default next time.
            DemoMode.IsActive = true;
            Choose(ApiEnvironment.Env.DevServer, remember: DemoChoice);
        }

        private void Choose(ApiEnvironment.Env env, string remember = null)
        {
            ApiEnvironment.Target = env;
            // The value is saved as the enum name, "Production" or "DevServer", which matches the
            // strings parsed in the constructor.
            Properties.Settings.Default.DebugApiEnvironment = remember ?? env.ToString();
            Properties.Settings.Default.Save();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Shows the chooser modally. While it is open the application does not shut down when
        /// its windows close; the previous shutdown mode is restored afterwards. A failure
        /// leaves the current choice in place.
        /// </summary>
        public static void PromptAndApply()
        {
            Application app  = Application.Current;
            ShutdownMode prev = app?.ShutdownMode ?? ShutdownMode.OnLastWindowClose;
            try
            {
                // While the app has no other window open, closing this dialog would otherwise shut
                // the application down.
                if (app != null) app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                ModalDialog.Show(new DebugEnvironmentChooserWindow(), null);
            }
            catch
            {
            }
            finally
            {
                if (app != null) app.ShutdownMode = prev;
            }
        }
    }
}
