/*
 * Builds the spPivot_GetStateCounts2 call and hands it to a helper that maps each row to an
 * attribute value plus nineteen counts from columns T0 to T18. The table name goes in without a ##
 * prefix.
 */
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_GetStateCounts
    {
        public async static Task<List<spPivot_GetStateCounts_Row>> Go(DbConn dbAE, string tempTable, string VisibleActivityStates)
        {
            string spCall = $"exec spPivot_GetStateCounts2 '{tempTable?.Replace("'", "''")}', '{VisibleActivityStates?.Replace("'", "''")}'";
            return await addToList(dbAE, spCall);
        }
        /// <summary>
        /// Despite the async signature, the query runs synchronously and nothing is awaited.
        /// </summary>
        async static Task<List<spPivot_GetStateCounts_Row>> addToList(DbConn dbAE, string sql)
        {
            var dt = dbAE.ExDt(sql);

            List<spPivot_GetStateCounts_Row> ret_A = new List<spPivot_GetStateCounts_Row>();

            // Each row yields one item, so an empty table yields an empty list.
            foreach (DataRow r in dt.Rows)
            {
                var item = new spPivot_GetStateCounts_Row();
                item.Attrib_Value = Helpers.GetStringFromDataRow(r, "Attrib_Value");
                item.Activity_State = new List<int>();
                // With the inclusive bound there are 19 counts, T0 through T18, each unboxed as an
                // int.
                for (int i = 0; i <= 18; i++)
                {
                    int count = (int)r[$"T{i}"];
                    item.Activity_State.Add(count);
                }
                ret_A.Add(item);
            }
            return ret_A;
        }
    }
}
