/*
 * Runs spGetInbox2 and reads two result sets. The first holds the inbox activity rows, up to
 * MaxCount of them. The second holds the total matching count in its first cell. It returns the
 * count together with the activities.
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

namespace Telbevex.Ext.ADO.SP
{
    public static class spGetInbox
    {
        public static Tuple2_IntIEnumerableActivityInstance Go(DbConn dbAE, int project_id, int limitToTeamAE_id, List<int> visibleActivityStates, string tempTableRef, int alertIndex, int MaxCount)
        {
            string actours = String.Join(",", visibleActivityStates);
            // The states are joined into one quoted list, so 2 and 3 become '2,3'.
            string sql = $"exec spGetInbox2 '{tempTableRef?.Replace("'", "''")}', '{actours}', {MaxCount}, {project_id}, {limitToTeamAE_id}, {alertIndex}";
            var list = new List<ActivityInstance>();
            DataSet dss = dbAE.ExDs(sql);
            DataTable dt = dss.Tables[0];
            // The total count comes from the second result set and can exceed the number of rows
            // returned when MaxCount caps the first.
            int TotalCount = (int)dss.Tables[1].Rows[0][0];

            foreach (DataRow dr in dt.Rows)
            {
                ActivityInstance ai = (ActivityInstance)EObj.GetNewObjFromDataRow(null, dr);
                // These three columns are copied only when they are not null, so a null leaves the
                // default value set by GetNewObjFromDataRow.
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
                list.Add(ai);
            }
            return new Tuple2_IntIEnumerableActivityInstance(TotalCount, list);
        }
    }
}
