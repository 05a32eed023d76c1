/*
 * Runs the stage-three state-counts procedure and builds, for each attribute value, a list of
 * nineteen counts taken from columns T0 to T18. The table name is passed as given, without a ##
 * prefix. Although the method is declared async, all work runs synchronously and the returned task
 * is already complete.
 */
using Telbevex;
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage3_GetStateCounts
    {
        public async static Task<List<spPivot_GetStateCounts_Row>> Go(DbConn dbAE, string tempTableRef_noHashes, string VisibleActivityStates)
        {
            string spCall = $"exec spPivot_Stage3_GetStateCounts '{tempTableRef_noHashes?.Replace("'", "''")}', '{VisibleActivityStates?.Replace("'", "''")}'";
            var dt = dbAE.ExDt(spCall);

            List<spPivot_GetStateCounts_Row> ret_A = new List<spPivot_GetStateCounts_Row>();

            if (dt != null)
            {
                foreach (DataRow r in dt.Rows)
                {
                    var item = new spPivot_GetStateCounts_Row()
                    {
                        Attrib_Value = Helpers.GetStringFromDataRow(r, "Attrib_Value"),
                        Activity_State = new List<int>()
                    };
                    // The bound is inclusive, so i runs from 0 to 18, and each Tn column must hold
                    // a non-null int for the cast.
                    for (int i = 0; i <= 18; i++)
                    {
                        item.Activity_State.Add((int)r[$"T{i}"]);
                    }
                    ret_A.Add(item);
                }
            }

            return await Task.FromResult(ret_A);
        }
    }
}
