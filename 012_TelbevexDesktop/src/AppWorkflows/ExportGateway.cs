/*
 * Opens the export dialogs modally, one for a list of activity instances and one for a spreadsheet
 * grid. Each creates a new window, initialises it, and shows it through the custom chrome modal
 * helper.
 */
using Telbevex.Desktop.Exporting;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.WpfInterop;
using System.Collections.Generic;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Workflow
    /// </summary>
    public static class ExportGateway
    {
        public static void ExportActivities(List<Telbevex.Base.Objects.ActivityInstance> ais, bool openAfterExport)
        {
            ExportActivities w = new ExportActivities();
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            w.Init(ais, openAfterExport);

            CustomChromeLibrary.ModalDialog.Show(w, null);
        }

        public static void ExportSpreadsheet(EditorGrid ediGrid, Spreadsheet_VM ss_vm)
        {
            ExportSpreadsheet w = new ExportSpreadsheet();

            // The options take the grid plus two pivot-tree flags read from the sheet's subset, so
            // ss_vm and its subset must not be null.
            var options = new SpreadsheetExportOptions_VM(ediGrid, ss_vm.subset.DataSourceIsPivotTreeAndHasAnotherLevel, ss_vm.subset.DataSourceIsPivotTree);
            w.Init(options);
            CustomChromeLibrary.ModalDialog.Show(w, null);
        }


    }
}
