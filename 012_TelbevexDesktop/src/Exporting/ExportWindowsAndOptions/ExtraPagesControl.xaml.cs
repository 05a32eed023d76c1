/*
 * Lets the user pick or clear a PDF whose pages are added at the front or end of the export. The
 * chosen path is written into the BaseExportOptions_VM in DataContext.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Interaction logic for ExtraPagesControl.xaml
/// </summary>
public partial class ExtraPagesControl : UserControl
{
    public ExtraPagesControl()
	{
        this.InitializeComponent();
    }

    /// <summary>
    /// This is null when DataContext is another type, so every handler does nothing in that case.
    /// </summary>
    private BaseExportOptions_VM? Vm => DataContext as BaseExportOptions_VM;

    private static string? PickPdf(string title) {
        var dlg = new OpenFileDialog {
            Title = title,
            Filter = "PDF files (*.pdf)|*.pdf",
            CheckFileExists = true,
            Multiselect = false,
        };
        // ShowDialog returns bool?, so cancelling gives null. The handlers then keep the old path.
        return dlg.ShowDialog() == true ? dlg.FileName : null;
    }

    private void ChooseLeading_Click(object sender, RoutedEventArgs e) {
        var vm = Vm;
        if (vm is null) return;
        var path = PickPdf("Add pages at the front");
        if (path is not null) vm.LeadingPdfPath = path;
    }

    private void ChooseTrailing_Click(object sender, RoutedEventArgs e) {
        var vm = Vm;
        if (vm is null) return;
        var path = PickPdf("Add pages at the end");
        if (path is not null) vm.TrailingPdfPath = path;
    }

    /// <summary>
    /// Clearing sets the path to null rather than an empty string.
    /// </summary>
    private void ClearLeading_Click(object sender, RoutedEventArgs e)
        => Vm?.LeadingPdfPath = null;

    private void ClearTrailing_Click(object sender, RoutedEventArgs e)
        => Vm?.TrailingPdfPath = null;
}
