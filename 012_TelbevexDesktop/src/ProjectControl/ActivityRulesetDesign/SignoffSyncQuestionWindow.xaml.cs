// File: ActivityExchange/ProjectFiles/SignoffSyncQuestionWindow.xaml.cs
//
// Small modal Yes/No question window for syncing sign-off settings.
// Returns true when the user chose "Apply".

using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public partial class SignoffSyncQuestionWindow : CustomChromeLibrary.CustomChromeWindow
    {
        /// <summary>
        /// The constructor is private, so the window is only made through Confirm.
        /// </summary>
        private SignoffSyncQuestionWindow(string title, string message)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            Title = title;
            txtBody.Text = message;
            // Setting DialogResult closes a modal window, and Close() is called too so each button
            // ends the dialog either way.
            btnApply.Click += (_, _) => { DialogResult = true; Close(); };
            btnNotNow.Click += (_, _) => { DialogResult = false; Close(); };
        }

        /// <summary>
        /// Shows the window modally and returns true when the user clicked
        /// "Apply", false for "Not now".
        /// </summary>
        public static bool Confirm(string title, string message)
        {
            var win = new SignoffSyncQuestionWindow(title, message);
            // Treats a null result, such as closing the window from the title bar, the same as
            // "Not now" and returns false.
            return CustomChromeLibrary.ModalDialog.Show(win, null) == true;
        }
    }
}
