/*
 * Runs the stage-three activities procedure on a global temp table and maps each row of the first
 * result set to an activity row. A second result set gives the row limit and the real total, and
 * when the total is larger a message row is appended after the data.
 */
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage3_GetActivities
    {
        public static List<spPivot_Activities2_Row> Go(DbConn dbAE, string tempTableRef_noHashes, int maxResults)
        {
            // Single quotes are doubled so the name stays inside the SQL literal, and the ##
            // prefix is added here.
            string spCall = $"exec spPivot_Stage3_GetActivities '##{tempTableRef_noHashes?.Replace("'", "''")}', {maxResults}";

            List<spPivot_Activities2_Row> ret_A = new List<spPivot_Activities2_Row>();

            DataSet dataset = dbAE.ExDs(spCall);

            if (dataset != null && dataset.Tables.Count > 0)
            {
                foreach (DataRow r in dataset.Tables[0].Rows)
                {
                    ret_A.Add(new spPivot_Activities2_Row(r));
                }
                if (dataset.Tables.Count > 1)
                {
                    DataTable meta_dt = dataset.Tables[1];
                    int maxRows       = (int)meta_dt.Rows[0][0];
                    int actualRows    = (int)meta_dt.Rows[0][1];
                    // For example, a limit of 500 and a total of 1200 appends "Maximum 500 of a
                    // total 1200 returned."
                    if (actualRows > maxRows)
                    {
                        spPivot_Activities2_Row errRow = new spPivot_Activities2_Row();
                        errRow.D = $"Maximum {maxRows} of a total {actualRows} returned.";
                        ret_A.Add(errRow);
                    }

                }
            }

            return ret_A;
        }
    }
}
