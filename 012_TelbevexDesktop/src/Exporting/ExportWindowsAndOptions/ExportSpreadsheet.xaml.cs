/*
 * Shows the spreadsheet PDF export options window and runs the export. Init binds the options view
 * model. Create copies the titles and page setup onto the sheet, saves settings, builds and
 * initializes an export document model, exports it to PDF on this window's dispatcher, and then
 * closes. Closing by any route asks the view model's ss member to refresh its page edge.
 */
using Telbevex.Base;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Properties;
using CustomChromeLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Interaction logic for ExportSpreadsheet.xaml
/// </summary>
public partial class ExportSpreadsheet : CustomChromeWindow
{
	public ExportSpreadsheet()
    {
        this.InitializeComponent();
        btnCancel.Click += OnBtnCancel_Click;
        btnCreate.Click += OnBtnCreate_Click;
        // The null-conditionals let the window close without error when no view model or ss member
        // is set.
        Closed += (_, _) => (DataContext as SpreadsheetExportOptions_VM)?.ss?.RefreshPageEdge();
    }

    public async void Init(SpreadsheetExportOptions_VM vm)
    {
        btnCreate.IsEnabled = false;
        DataContext = vm;
        btnCreate.IsEnabled = true;
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private async void OnBtnCreate_Click(object sender, RoutedEventArgs e)
    {
        // This stays disabled during the export so a second click cannot start another one. It is
        // not re-enabled here because the window closes at the end.
        btnCreate.IsEnabled = false;

        var vm = (SpreadsheetExportOptions_VM)DataContext;

        if (vm.Sheet is not null)
        {
            // Null titles become empty strings, so the sheet always gets four non-null entries.
            vm.Sheet.PdfTitles = [vm.Title1 ?? "", vm.Title2 ?? "", vm.Title3 ?? "", vm.Title4 ?? ""];
            vm.Sheet.PdfPageSetup = vm.PageSetup;
        }

        // A null checkbox value is stored as false.
        Settings.Default.IncludePageNumbers = vm.IncludePageNumbers ?? false;
        vm.SaveSettings();

        Settings.Default.Save();

        var sfe = new SpreadsheetDocumentForExport_VM(vm);

        // The document model must finish Init before the exporter is built from it.
        await sfe.Init();

        var t = new SpreadsheetExporter(sfe);

        await t.ExportToPDF(Dispatcher);

        this.Close();
    }
}
