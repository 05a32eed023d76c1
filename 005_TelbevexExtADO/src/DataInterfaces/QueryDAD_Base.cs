/*
 * Abstract contract for a query data-access object, built around one temp table reference: build
 * the table from a list of ids, read early and final pivot results, add or remove columns, then
 * drop the temp tables.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.PivotData;

namespace Telbevex.Ext.ADO.DataInterfaces
{
    public abstract class QueryDAD_Base
    {
        public abstract Task<int> BuildTable(string tempTableRef, List<int> ids);

        public abstract Task<Tuple2_ListExternalAttributeRowPivotEs> GetEarlyAndFinalResults(string tempTableRef);

        public abstract Task<PivotEs> Step9_GetFinalResultsAsync(string tempTableRef);

        public abstract Task AddAndRemoveColumns(string tempTableRef, List<QueryAttributeBase> needToRemove, List<QueryAttributeBase> needToAdd);

        public List<QueryColumn> Columns { get; set; }

        public abstract Task DropTempTables(string tempTableRef);
    }
}
