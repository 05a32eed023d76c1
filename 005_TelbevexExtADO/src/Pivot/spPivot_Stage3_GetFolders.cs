/*
 * Runs the stage-three folders procedure for one pivot level of a global temp table and maps every
 * returned row to a folder row. The level, the final-level flag and the tree-sort flag are passed
 * through as integers.
 */
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage3_GetFolders
    {
        public static List<spPivot_Folders2_Row> Go(DbConn dbAE,
                                                    string tempTableRef_noHashes,
                                                    int level,
                                                    int isFinalLevel,
                                                    int sortOnPivotTree)
        {
            string spCall = $"exec spPivot_Stage3_GetFolders '##{tempTableRef_noHashes?.Replace("'", "''")}', {level}, {isFinalLevel}, {sortOnPivotTree}";

            List<spPivot_Folders2_Row> ret_A = new List<spPivot_Folders2_Row>();

            DataTable dt = dbAE.ExDt(spCall);

            // A null table gives an empty list rather than null.
            if (dt != null)
            {
                foreach (DataRow r in dt.Rows)
                {
                    ret_A.Add(new spPivot_Folders2_Row(r));
                }
            }

            return ret_A;
        }
    }
}
