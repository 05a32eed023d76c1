/*
 * Shows a window whose text box displays the string passed to Init, with a close button wired in
 * the constructor.
 */
using System.Windows;
using CustomChromeLibrary;

namespace Telbevex.Desktop.MainInterface
{
/// <summary>
/// Lógica de interacción para CrashWindow.xaml
/// </summary>
public partial class CrashWindow : CustomChromeWindow
    {
        public CrashWindow()
        {
            InitializeComponent();

            btnClose.Click += new RoutedEventHandler(BtnClose_Click);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Replaces the whole text box content with s and does not append to it.
        /// </summary>
        public void Init(string s)
        {
            txtOut.Text = s;
        }
    }
}
