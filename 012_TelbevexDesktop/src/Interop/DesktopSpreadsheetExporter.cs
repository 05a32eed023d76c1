/*
 * Writes rows into a single sheet named "Export" of a new workbook, then saves it. Row and cell
 * indices start at zero, so rows may differ in length.
 */
using System.Collections.Generic;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop
{
    internal sealed class DesktopSpreadsheetExporter : ISpreadsheetExporter
    {
        public void ExportRows(IEnumerable<object[]> rows)
        {
            // The using block disposes the workbook after the save, including when writing throws.
            using (XlsxWorkbook wb = new XlsxWorkbook())
            {
                XlsxSheet ws = wb.AddSheet("Export");
                int r = 0;
                foreach (object[] row in rows)
                {
                    for (int c = 0; c < row.Length; c++)
                        ws.Set(r, c, row[c]);
                    r++;
                }
                wb.Save("", true);
            }
        }
    }
}
