/*
 * A settings page with one button that opens the signed-in user's profile editor through the auth
 * object of GeneralContext.pipeTelbevexNew.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class ManageAccountControl : UserControl
    {
        public ManageAccountControl()
        {
            InitializeComponent();
        }

        public void Init()
        {
        }

        private async void ManageUserAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var auth = ((PipelineAPI?)GeneralContext.pipeTelbevexNew)?.auth;
                // A null pipe or a null auth both mean nobody is signed in, so the user is told
                // and nothing else happens.
                if (auth is null)
                {
                    Display.Notify("Manage My Account", "Please sign in first.", Display2.Category.Error);
                    return;
                }

                // The button stays disabled while EditProfile runs, which blocks a second edit
                // from starting; the finally re-enables it even if the edit throws.
                btnManageAccount.IsEnabled = false;
                try
                {
                    await auth.EditProfile();
                }
                finally
                {
                    btnManageAccount.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown as a notification instead of escaping the async void handler.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }
}
