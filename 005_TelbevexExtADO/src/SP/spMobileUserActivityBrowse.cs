/*
 * Browses a mobile user's activities through spMobileUserActivityBrowse. Both methods call it with
 * the team, the user, a folder or work package id and a context. The folder method pairs the
 * activityCount column with the object built from each row. The work package method builds
 * ActivityInstance objects and adds planned dates. Both return null when project_id, teamAE_id or
 * user_id is 0, or when the procedure returns no rows. project_id is checked but not sent to the
 * procedure.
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
    public static class spMobileUserActivityBrowse
    {

        public static IEnumerable<Tuple2_IntObj> Go_BrowseFolders_AE(DbConn dbAE, int project_id, int teamAE_id, int user_id, int parent_id, int context)
        {
            if (project_id == 0 || teamAE_id == 0 || user_id == 0)
            {
                return null;
            }
            
            var list = new List<Tuple2_IntObj>();

            try
            {
                string sql = $"exec spMobileUserActivityBrowse {teamAE_id}, {user_id}, {parent_id}, {context};";
                DataTable dt = dbAE.ExDt(sql);
                
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // activityCount must be present and non-null in every row, or the int cast
                    // throws.
                    int activityCount = (int)dr["activityCount"];
                    var item = EObj.GetNewObjFromDataRow(null, dr);
                    list.Add(new Tuple2_IntObj(activityCount, item));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return list;
        }


        /// <summary>
        /// Uses the same procedure as Go_BrowseFolders_AE, with the work package id in place of
        /// parent_id.
        /// </summary>
        public static IEnumerable<ActivityInstance> Go_BrowseWorkPackageContents_AE(DbConn dbAE, int project_id, int teamAE_id, int user_id, int wp_id, int context)
        {
            if (project_id == 0 || teamAE_id == 0 || user_id == 0)
            {
                return null;
            }

            var list = new List<ActivityInstance>();

            try
            {
                string sql = $"exec spMobileUserActivityBrowse {teamAE_id}, {user_id}, {wp_id}, {context};";
                DataTable dt = dbAE.ExDt(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    ActivityInstance ai = (ActivityInstance)EObj.GetNewObjFromDataRow(null, dr);
                    // DueDate and StartDate are optional in the result set. They are read only
                    // when the column exists and the value is not null.
                    if (dt.Columns.Contains("DueDate") && dr.IsNull("DueDate") == false)
                    {
                        ai.DueDate_planned = (Int64?)dr["DueDate"];
                    }
                    if (dt.Columns.Contains("StartDate") && dr.IsNull("StartDate") == false)
                    {
                        ai.StartDate_planned = (Int64?)dr["StartDate"];
                    }
                    
                    list.Add(ai);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return list;

        }

    }
}
