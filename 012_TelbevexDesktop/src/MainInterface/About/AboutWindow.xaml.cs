/*
 * Code-behind for the About window, where the close button unhooks its own Click handler before
 * closing the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.MainInterface.About;

public partial class AboutWindow : CustomChromeWindow
{
    public AboutWindow()
    {
        InitializeComponent();

        btnClose.Click += BtnClose_Click;
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        btnClose.Click -= BtnClose_Click;
        Close();
    }

    private void BtnWeb_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute must be true for a web address to open in the default browser on .NET
        // Core and later.
        Process.Start(new ProcessStartInfo("https://product.example") { UseShellExecute = true });
    }
}
