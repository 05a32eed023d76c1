/*
 * Runs spGetInboxes2, which returns one activity result set per inbox followed by a final counts
 * table. Row i of that table holds the total count and the activity state index of result set i.
 * For example, four result sets give three inboxes, which are matched to count rows 0 to 2.
 * Inboxes whose total count is 0 are left out, so the returned list can be shorter than the number
 * of result sets.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO;

namespace Telbevex.Ext.ADO.SP
{
    public static class spGetInboxes
    {
        public static IEnumerable<spGetInboxes_Inbox> Go(DbConn dbAE, int project_id, int limitToTeamAE_id, int limitToUserTelbevex_id, List<int> visibleActivityStates, string tempTableRef, int alertIndex, int MaxCount)
        {
            string actours = String.Join(",", visibleActivityStates);
            string sql = $"exec spGetInboxes2 '{tempTableRef?.Replace("'", "''")}', '{actours}', {MaxCount}, {project_id}, {limitToTeamAE_id}, {limitToUserTelbevex_id}, {alertIndex}";
            DataSet dss = dbAE.ExDs(sql);

            // The counts table is always taken from the last result set; the loop below stops just
            // before it.
            DataTable allCounts = dss.Tables[dss.Tables.Count - 1];

            List<spGetInboxes_Inbox> returnList = new List<spGetInboxes_Inbox>();


            for (int i = 0; i < dss.Tables.Count - 1; i++)
            {
                spGetInboxes_Inbox inbox = new spGetInboxes_Inbox();

                // Counts are matched to inboxes by position, so the procedure must emit count rows
                // in the same order as the activity result sets.
                inbox.TotalCount = (int)allCounts.Rows[i][0];
                inbox.ActivityStateForAppScopeIndex = (int)allCounts.Rows[i][1];
                foreach (DataRow dr in dss.Tables[i].Rows)
                {
                    ActivityInstance ai = (ActivityInstance)EObj.GetNewObjFromDataRow(null, dr);
                    if (dr.IsNull("LastUDE") == false)
                    {
                        ai.LastUserDrivenEvent_id = (int)dr["LastUDE"];
                    }
                    if (dr.IsNull("DueDate_planned") == false)
                    {
                        ai.DueDate_planned = (Int64?)dr["DueDate_planned"];
                    }
                    if (dr.IsNull("LastModified") == false)
                    {
                        ai.LastModifiedDateTicks = (Int64?)dr["LastModified"];
                    }

                    inbox.Activities.Add(ai);
                }

                // Inboxes with a zero total count are still built but not returned.
                if (inbox.TotalCount > 0)
                {
                    returnList.Add(inbox);
                }
            }

            return returnList;
        }
    }
}
