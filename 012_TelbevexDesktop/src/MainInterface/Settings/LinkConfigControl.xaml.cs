/*
 * A settings page that shows whether the application's link is registered and lets the user
 * register or remove it through RegistryStuff. Init creates a LinkConfig_VM, makes it the
 * DataContext and reads the current state into LinkEnabled. Both buttons cast DataContext back to
 * that view model, so Init has to run before either is clicked. RegisterLink passes the running
 * executable's path and the flag, then re-reads the registered state instead of trusting the flag;
 * any exception is shown as an error dialog.
 */
using Telbevex.Base.NamedPipesComms;
using Telbevex.WpfInterop;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class LinkConfigControl : UserControl
    {
        public LinkConfigControl()
        {
            InitializeComponent();
        }

        public async Task Init()
        {
            var model = new LinkConfig_VM();
            DataContext = model;
            model.Init();
        }

        private async void btnRegisterLink_Click(object sender, RoutedEventArgs e)
        {
            await ((LinkConfig_VM)DataContext).RegisterLink(true);
        }

        private async void btnDeRegisterLink_Click(object sender, RoutedEventArgs e)
        {
            await ((LinkConfig_VM)DataContext).RegisterLink(false);
        }
    }


    public class LinkConfig_VM: Base_VM
    {
        private bool _LinkEnabled;
        public bool LinkEnabled
        {
            get { return _LinkEnabled; }
            // Raising the notification on every assignment keeps the bound widget in step,
            // including after the re-read in RegisterLink.
            set { _LinkEnabled = value; RaisePropertyChanged("LinkEnabled"); }
        }

        public async Task Init()
        {
            LinkEnabled = RegistryStuff.IsAlreadyRegistered();
        }

        public async Task RegisterLink(bool b)
        {
            try
            {
                // ProcessPath can be null; throwing here sends that case to the same error dialog
                // as a failed registration.
                var cmd = Environment.ProcessPath ?? throw new InvalidOperationException("Cannot determine the application path.");
                RegistryStuff.RegisterMyProtocol(cmd, b);
                LinkEnabled = RegistryStuff.IsAlreadyRegistered();
            }
            catch (Exception ex)
            {
                Display2.ErrorDialog("Error Registering Link", ex.Message);
            }
        }
    }
}
