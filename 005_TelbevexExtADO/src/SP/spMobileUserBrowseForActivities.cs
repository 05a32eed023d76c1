/*
 * Gets a mobile dashboard summary for one user in one team from the first row of
 * spMobileUserBrowseForActivities. It returns null for any zero id or an empty result, and
 * otherwise a list of eight ints.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Ext.ADO.SP
{
    public static class spMobileUserBrowseForActivities
    {

        public static List<int> Go_DashboardSummary(DbConn dbAE, int project_id, int teamAE_id, int user_id)
        {
            if(project_id==0 || teamAE_id==0 || user_id==0)
            {
                return null;
            }


            // Sent (assigned to the team member) and Complete (submitted by the team member, the
            // TMComplete state) are passed as one quoted comma list, e.g. '2,3'.
            string activityStates = "'" + ((int)ActivityInstance.State.TL_AssignedTo_TM).ToString() + "," + ((int)ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL).ToString() + "'";
            List<int> results = new List<int>();
            try
            {
                // The state list is already wrapped in quotes, so it goes into the command without
                // further quoting.
                string sql = $"exec spMobileUserBrowseForActivities {teamAE_id}, {user_id}, {activityStates}, 0, -1;";
                DataTable dt = dbAE.ExDt(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                // Positions in the list: 0 to 4 are result columns 0 to 4, 5 is teamAE_id, and 6
                // and 7 are result columns 5 and 6. Callers reading by index must keep this order.
                results.Add((int)dt.Rows[0][0]);
                results.Add((int)dt.Rows[0][1]);
                results.Add((int)dt.Rows[0][2]);
                results.Add((int)dt.Rows[0][3]);
                results.Add((int)dt.Rows[0][4]);
                results.Add(teamAE_id);
                results.Add((int)dt.Rows[0][5]);
                results.Add((int)dt.Rows[0][6]);
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return results;
        }
    }
}
