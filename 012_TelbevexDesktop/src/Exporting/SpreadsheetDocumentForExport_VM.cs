/*
 * Export document for spreadsheets: the page title comes from the spreadsheet options' first
 * title, and the spreadsheet side panel is always visible.
 */
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using System.Windows;

namespace Telbevex.Desktop.Exporting
{
    public class SpreadsheetDocumentForExport_VM : BaseDocument_VM
    {
      public Visibility SpreadsheetRightPanel_Vis { get { return Visibility.Visible; } }

      /// <summary>
      /// The cast holds because the constructor accepts only SpreadsheetExportOptions_VM.
      /// </summary>
      public SpreadsheetExportOptions_VM ExportOptions_Spreadsheet { get { return (SpreadsheetExportOptions_VM)ExportOptions; } }

      public string PageTitle 
        { 
            get
            {
                return  ExportOptions_Spreadsheet?.Title1;
            }
        
        }

        public SpreadsheetDocumentForExport_VM(SpreadsheetExportOptions_VM exportOptions) : base(exportOptions) 
        {

        }

    }
}
