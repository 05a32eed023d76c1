using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Base.PivotData;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// <para>Abstract data access for spreadsheet query results: builds and drops the temp tables,
    /// adds and removes columns, and returns the early and final results.</para>
    /// </summary>
    public abstract class QueryDAD_Base
    {
        #region member(s)
        public List<QueryColumn> Columns { get; set; }
        #endregion

        ///----------------------------------------------------------------------
        ///
        #region constructor(s)
        protected QueryDAD_Base() { }
        #endregion
        ///----------------------------------------------------------------------
        ///
        public abstract Task<int> BuildTable(string tempTableRef, List<int> ids);
        /// <summary>
        /// Implementations run against the temp table named by tempTableRef; BuildTable is expected
        /// to create it and DropTempTables to remove it.
        /// </summary>
        public abstract Task<Tuple2_ListWorldAttributeRowPivotEs> GetEarlyAndFinalResults(string tempTableRef);
        public abstract Task<PivotEs> Step9_GetFinalResultsAsync(string tempTableRef);
        public abstract Task AddAndRemoveColumns(string tempTableRef, List<QueryAttributeBase> needToRemove, List<QueryAttributeBase> needToAdd);
        public abstract Task DropTempTables(string tempTableRef);
    }
}
