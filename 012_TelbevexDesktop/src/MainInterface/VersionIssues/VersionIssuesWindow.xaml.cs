/*
 * A notice control whose one button opens the product website; its view model adds nothing to
 * Base_VM.
 */
using Telbevex.Base;
using CustomChromeLibrary;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.VersionIssues
{
    public partial class VersionIssuesWindow : UserControl
    {

        public VersionIssuesWindow()
        {
            InitializeComponent();
        }

        private void BtnWeb_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the operating system open the address with its default handler,
            // which starting a web address needs.
            Process.Start(new ProcessStartInfo("https://www.product-site.example")
            {
                UseShellExecute = true,
            });
        }
    }

    public class VersionIssues_VM : Telbevex.WpfInterop.Base_VM
    {
    }
}
