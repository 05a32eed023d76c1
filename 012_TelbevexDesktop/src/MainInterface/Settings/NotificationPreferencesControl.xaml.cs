/*
 * Hosts the notification preferences editor, whose view model Init creates and loads for the given
 * user context.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Api.ActivityExchange.Session;
using UserControl = System.Windows.Controls.UserControl;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class NotificationPreferencesControl : UserControl
    {
        private NotificationPreferences_VM _vm;

        public NotificationPreferencesControl()
        {
            this.InitializeComponent();
        }

        public async Task Init(ICurrentUserContext pipeTelbevexNew)
        {
            // Each Init replaces any earlier view model, and the new one becomes the DataContext
            // before Load runs.
            _vm = new NotificationPreferences_VM();
            this.DataContext = _vm;
            await _vm.Load(pipeTelbevexNew);
        }
    }
}
