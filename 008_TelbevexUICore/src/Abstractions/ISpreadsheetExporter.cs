/*
 * Accepts spreadsheet rows for export, each row an array of cell values.
 */
using System.Collections.Generic;

namespace Telbevex.UI.Core.Abstractions
{
    public interface ISpreadsheetExporter
    {
        void ExportRows(IEnumerable<object[]> rows);
    }
}
