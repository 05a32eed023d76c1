/*
 * Account settings window. Init must be called after construction. It sets one UserProfile_VM as
 * the DataContext and starts each section in turn. The signature and qualifications sections share
 * that view model, and notification preferences get the general context pipeline.
 */
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class UserSettingsWindow : CustomChromeWindow
    {
        public UserSettingsWindow()
        {
            InitializeComponent();

            btnClose.Click += OnBtnClose_Click;
        }

        public async Task Init()
        {
            var vm = new UserProfile_VM()
            {
                Title = "My Account Settings",
            };

            this.DataContext = vm;

            await signatureControl.Init(vm);
            accountControl.Init();
            await qualificationsControl.Init(vm);
            // This step loads the notification toggles from GeneralContext.pipeTelbevexNew and not
            // from the view model.
            await notificationPreferencesControl.Init(GeneralContext.pipeTelbevexNew);
        }

        private void OnBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
