using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.SP;
using System;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.Extensions
{
    /// <summary>
    /// EActivityAssignments
    /// 
    /// Helper methods for activity assignments.   It requires a connectivity with the ADO classes.
    ///                 
    /// Inventory
    ///     public static List&lt;ActivityAssignmentAndPlan&gt; GetAssignmentsForActivity(DbConn dbAE, int activity_id) 
    ///     public static void SetDueDate(List&lt;int&gt; activity_ids, DbConn dbAE, ...)
    /// </summary>
    public static class EActivityAssignments
    {
        /// <summary>
        /// This method finds all the assignments of a specific activity instance (Rel) with their
        /// working plans.   The call returns each assignment rel with its parent object, and
        /// the project plan when one qualifies.   (spGetAssignmentsAndPlansForActivity)
        /// </summary>
        public static List<ActivityAssignmentAndPlan> GetAssignmentsForActivity(DbConn dbAE, int activity_id)
        {
            // Each row yields one entry, so an activity with no assignments returns an empty list
            // rather than null.
            List<ActivityAssignmentAndPlan> ret = new List<ActivityAssignmentAndPlan>();

            // The activity id is an int, so formatting it straight into the command text can only
            // yield digits and an optional minus sign.
            string sql = $"exec spGetAssignmentsAndPlansForActivity {activity_id}";
            DataTable dt = dbAE.ExDt(sql, 30);
            foreach (DataRow row in dt.Rows)
            {
                ActivityAssignmentAndPlan X = new ActivityAssignmentAndPlan();
                // Columns prefixed "r0" describe the assignment rel and "o1" its parent object;
                // both come from the same row.
                X.Assignment = (Telbevex.Base.Rel.Rel_Team_ActivityInstance)ERel.GetNewRelFromDataRow(row, "r0");
                X.Parent = EObj.GetNewObjFromDataRow(row, "o1");

                // Populate the system data records of the parent object associated with the assignment,
                // so the caller gets it fully loaded.
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(X.Parent, dbAE);

                // If there is a project plan that qualifies, that is also returned to the caller.
                if (row["id"] != DBNull.Value)
                {
                    // A null "id" column means no plan qualified for this assignment, and Plan is
                    // left unset.
                    X.Plan = EProjectPlan.GetNewObj(row);
                }
                ret.Add(X);
            }
            return ret;
        }

        /// <summary>
        /// Sets the due-date for activity and assignment team. Passing in year zero will clear
        /// out the due date.   This stored procedure can handle a range of activities for the
        /// (due date).
        /// 
        /// This proc can handle a list of one or more activities which are fully determined 
        /// by the caller.   Sql doesn't handle an array or list of values very well, so
        /// we pass the activities ids separated by commas.   (spSetDueDate)
        /// </summary>
        public static void SetDueDate(List<int> activity_ids, DbConn dbAE, // db to write the due date to.
            int proj_id, int Proj_or_TeamAE_id,
            int yy, int mm, int dd)
        {
            string description;
            // The ids become one comma-separated string such as "4,17,32"; an empty list gives an
            // empty string.
            string ActivityIDs = string.Join(",", activity_ids);

            // When year is zero, this indicates the HTML control did not have a date
            // automatically pass by the browser, indicating that the caller probably wants all
            // the due dates cleared out for an activity.
            if (yy == 0)
            {
                // Year zero clears the date, so month and day are ignored and zeros are sent for
                // all three parts.
                description = "The due date for this activity has been removed.";
                spSetDueDate.Go(dbAE, // db to write the due date to.
                    0,
                    ActivityIDs,
                    0, 0, 0,
                    proj_id, Proj_or_TeamAE_id,
                    description);
                return;
            }

            // This throws ArgumentOutOfRangeException for an impossible date such as 2023-02-30,
            // before anything is written.
            var due_date = new System.DateTime(yy, mm, dd);
            // The wording follows the server's current culture, for example "Tuesday, 5 March
            // 2024" or its local equivalent.
            description = "The due date for this activity has been set to " + due_date.ToLongDateString();

            spSetDueDate.Go(dbAE, // db to write the due date to.
                0,
                ActivityIDs,
                yy, mm, dd,
                proj_id, Proj_or_TeamAE_id,
                description);
        }
    }

}
