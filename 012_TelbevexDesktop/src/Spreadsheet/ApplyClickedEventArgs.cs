/*
 * Carries the two lists of query columns chosen when Apply is clicked: one list for AE columns and
 * one for external columns, each set once through the constructor.
 */
using Telbevex.Base.DataResults.SpreadsheetQuery;

namespace Telbevex.Desktop.Spreadsheet;

public class ApplyClickedEventArgs : EventArgs 
{
    public ApplyClickedEventArgs(List<QueryAttributeBase> columnsToLoad_AE, List<QueryAttributeBase> columnsToLoad_External)
    {
        ColumnsToLoad_AE = columnsToLoad_AE;
        ColumnsToLoad_External = columnsToLoad_External;
    }

    public List<QueryAttributeBase> ColumnsToLoad_AE { get; private set; }
    public List<QueryAttributeBase> ColumnsToLoad_External { get; private set; }
    
}
