/*
 * Builds a pivot of activities into a SQL Server global temporary table (##name) and then trims it
 * by deleting rows. Callers either get a generated table name or supply their own. The table is
 * filled by two staged stored procedures in a fixed order, filter then groups, and the filter's
 * Category then picks zero or more delete passes. Some delete passes call Stage3 first and then
 * join the ##name_OpsDD table, so that call must come before them. RestrictTableToJustUserAssigned
 * works on a table that is already built and can be run afterwards to narrow it to one user.
 */
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Linq;

namespace Telbevex.Ext.ADO.Pivot
{
    /// <summary>
    /// The class holds no state; all of it lives in the temp tables on the server, and every step
    /// goes through the DbConn that is passed in.
    /// </summary>
    public static class PivotBuilder
    {
        /// <summary>
        /// Builds a pivot temp table under a newly generated name, using the staged
        /// stored procedures in place of the single spPivot_Build call.
        /// </summary>
        /// <returns>The name of the temp table, without the leading hashes.</returns>
        public static string BuildTable(DbConn              dbAE, 
                                        int                 authd_user_id,
                                        PivotTreeFilter     filter,
                                        int                 proj_id,
                                        TrafficRouterCallInfo callinfo = null)
        {
            Random r = new Random();
            // Next's upper bound is exclusive, so the suffix is an eight-digit number from
            // 10000000 to 99999998; for user 42 a name looks like AE_P_42_12345678.
            string tempTableRef = $"AE_P_{authd_user_id}_{r.Next(10000000,99999999)}";

            // Delegates to the overload below, which returns the same string, so its result is not
            // needed here.
            BuildTable(dbAE, filter, tempTableRef, proj_id, callinfo);

            return tempTableRef;
        }

        /// <summary>
        /// Builds a pivot temp table with the given name, using the staged
        /// stored procedures in place of the single spPivot_Build call, then
        /// applies the exclusions of the filter's category.
        /// </summary>
        /// <returns>The name of the temp table, without the leading hashes.</returns>
        public static string BuildTable(DbConn              dbAE, 
                                        PivotTreeFilter     filter,
                                        string              tempTableRef,
                                        int                 proj_id,
                                        TrafficRouterCallInfo callinfo = null)
        {
            // The visible states become a comma list, e.g. {1, 2, 5} gives "1,2,5"; an empty set
            // gives an empty string.
            string aasCsv = string.Join(",", filter.VisibleActivityStates);

            // SQL-escape single quotes in the WHERE-fragments
            string groupAttrib = "";
            // Null fragments are passed on as empty strings rather than null.
            string whereClient = "";
            if (filter.parentWhere != null)         { whereClient = filter.parentWhere.Replace("'", "''"); }
            if (filter.group_results_on_attribute != null) { groupAttrib = filter.group_results_on_attribute.Replace("'", "''"); }

            // Logging is optional; nothing is written when the connection has no Log.
            if (dbAE.Log != null) { dbAE.Log.Write("** Building Pivot (staged) ************************************** ", true, true); }

            // Stage 1 takes the team, user, state list and client WHERE fragment; stage 2 is
            // called after it with the same table name, so both stages act on one table.
            spPivot_Stage1_BuildFilter.Go(
                dbAE,
                tempTableRef,
                filter.limitToTeamAE_id,
                filter.limitToUserAE_id,
                aasCsv,
                whereClient,
                callinfo);

            spPivot_Stage2_BuildGroups.Go(
                dbAE,
                tempTableRef,
                filter.limitToTeamAE_id,
                aasCsv,
                filter.includeAttValue,
                filter.includeRulesetInfo,
                groupAttrib,
                callinfo);

            // Categories not listed here, and All, leave the table as the two stages built it.
            switch (filter.Category)
            {

                case PivotTreeFilter.Categories.NotInWBS:
                    Telbevex.Ext.ADO.SP.spPivot_BuildExclude_WBS.Go(dbAE, tempTableRef, filter.Proj_or_Team_AE_id);
                    break;

                case PivotTreeFilter.Categories.HasAlerts:
                    int alertsFlag = 0;

                    // A null, empty or "0" param1 gives flag 0; anything else is parsed, and a
                    // non-numeric value makes int.Parse throw before the exclusion runs.
                    if (filter.param1 != null && filter.param1.Length > 0 && filter.param1 != "0")
                    {
                        alertsFlag = int.Parse(filter.param1);
                    }
                    SP.spPivot_BuildExclude_Alerts.Go(dbAE, tempTableRef, alertsFlag);
                    break;

                case PivotTreeFilter.Categories.DueInDays:    // Ops Due Date Falls
                    spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(dbAE, tempTableRef, proj_id, filter.limitToTeamAE_id, callinfo);
                    // The upper bound is -1, so param1 "-7" keeps listed-state rows with
                    // DaysOverdue from -7 to -1, while a positive param1 such as 3 matches nothing
                    // and empties the table.
                    ExcludeOverdues_FromOpsDD(dbAE, tempTableRef, int.Parse(filter.param1) , -1);
                    ExcludeCompletedStates(dbAE, tempTableRef);
                    break;

                case PivotTreeFilter.Categories.OverdueByDays:     // Delayed/Overdue
                    spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(dbAE, tempTableRef, proj_id, filter.limitToTeamAE_id, callinfo);
                    int minDays = int.Parse(filter.param1);
                    // A null or empty param2 gives no upper bound, so param1 "5" with param2 ""
                    // keeps rows with DaysOverdue of 5 or more, while "5" and "10" keep 5 to 10
                    // inclusive.
                    int? maxDays = string.IsNullOrEmpty(filter.param2) ? null : int.Parse(filter.param2);
                    ExcludeOverdues_FromOpsDD(dbAE, tempTableRef, minDays, maxDays);
                    ExcludeCompletedStates(dbAE, tempTableRef);
                    break;

                case PivotTreeFilter.Categories.ShowActionInDate:     // Action in Date Range
                    // param1 holds the numeric value of the sub-category; param2 and param3 hold
                    // the two ends of the range.
                    PivotTreeFilter.ShowActionInDateCategories cat = (PivotTreeFilter.ShowActionInDateCategories)int.Parse(filter.param1);

                    switch (cat)
                    {
                        case PivotTreeFilter.ShowActionInDateCategories.Due_Between_Date:
                        spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(dbAE, tempTableRef, proj_id, filter.limitToTeamAE_id, callinfo);
                        long dueFromTicks = long.Parse(filter.param2);
                        long dueToTicks   = long.Parse(filter.param3);
                        // Keeps only rows whose OpsDD due ticks lie in the inclusive range from
                        // param2 to param3; rows with no OpsDD entry are deleted too.
                        string spCall3 =
                            $@"
delete from t1 from ##{tempTableRef} t1
left join ##{tempTableRef}_OpsDD opsdd on t1.Activity_id = opsdd.Activity_id 
where opsdd.Activity_id is null or opsdd.DueDateTicks < {dueFromTicks}  or opsdd.DueDateTicks > {dueToTicks} ";

                        dbAE.ExNq(spCall3, 30, true);
                        break;

                    case PivotTreeFilter.ShowActionInDateCategories.Modified:
                        long eventsFromTicks = long.Parse(filter.param2);
                        long eventsToTicks   = long.Parse(filter.param3);
                        // A row survives only if its latest user-driven event, the MAX of
                        // ChangeTicks over the events linked to the activity, falls inside the
                        // inclusive tick range; activities with no linked events produce no group
                        // and are deleted.
                        string spCall2 = $@"
DELETE t1
FROM ##{tempTableRef} AS t1
WHERE NOT EXISTS (
    SELECT 1
    FROM tblRel AS ai_ude
    INNER JOIN vwUserDrivenEvents AS ude ON ude.id = ai_ude.idC
    WHERE ai_ude.idP = t1.Activity_id
      AND ai_ude.rtA = {(int)Base.Rel.RelTypes.ActivityInstance_UserDrivenEvent} 
    GROUP BY ai_ude.idP
    HAVING MAX(ude.ChangeTicks) >= {eventsFromTicks} AND MAX(ude.ChangeTicks) <= {eventsToTicks} );
";

                        dbAE.ExNq(spCall2, 30, true);
                        break;
                    default:

                        // The remaining sub-categories pass param2 and param3 unparsed to the
                        // stored procedure.
                        SP.spPivot_BuildExclude_ActionInDate.Go(dbAE, tempTableRef, cat, filter.param2, filter.param3);
                        break;
                    }
                    break;

                case PivotTreeFilter.Categories.All:
                    break;
            }

            return tempTableRef;
        }

        private static void ExcludeCompletedStates(DbConn dbAE, string tempTableRef)
        {
            // Deletes rows whose Activity_State is in this fixed list; ExcludeOverdues_FromOpsDD
            // keeps its own state list, and the two lists share no value.
            string spCall = $"delete from ##{tempTableRef} where Activity_State in (6, 7, 11, 12, 13, 16)";
            dbAE.ExNq(spCall, 30, true);
        }

        private static void ExcludeOverdues_FromOpsDD(DbConn dbAE, string tempTableRef, int minDaysOverdue, int? maxDaysOverdue)
        {
            // With min 3 and max 7 this yields "DaysOverdue >= 3 AND DaysOverdue <= 7"; with no
            // max, only the lower bound is used.
            string overdueCheck = maxDaysOverdue.HasValue ? $"DaysOverdue >= {minDaysOverdue} AND DaysOverdue <= {maxDaysOverdue.Value}" : $"DaysOverdue >= {minDaysOverdue}";
            // The state and range tests sit in the ON clause, so a row is deleted when no OpsDD
            // row for its activity passes all of them, including when the activity has no OpsDD
            // row at all.
            string spCall =
                $@"
delete t1
from ##{tempTableRef} t1
left join ##{tempTableRef}_OpsDD dd
       on dd.Activity_id = t1.Activity_id
      and dd.Activity_State in (1,2,3,4,5,8,9,10,15)
      and {overdueCheck}
where dd.Activity_id is null";

            dbAE.ExNq(spCall, 30, true);
        }

        /// <summary>
        /// Keeps rows where the user is linked to the activity through a User_ActivityInstance
        /// relation, or where the activity carries a category tag equal to any non-empty category
        /// tag on the user's extended object; a row with neither is deleted.
        /// </summary>
        public static void RestrictTableToJustUserAssigned(DbConn dbAE, string tempTableRef, int user_id)
        {
            // Both joins are left joins tested for NULL in WHERE, so one matching assignment or
            // category is enough to keep a row; several matches only repeat join rows, and each
            // table row is still deleted at most once.
            string spCall = $@"delete from t1 from ##{tempTableRef} t1  
            left join tblRel AS assignee_ai on t1.Activity_id = assignee_ai.idC
                and assignee_ai.rtA = {(int)Telbevex.Base.Rel.RelTypes.User_ActivityInstance} and assignee_ai.idP = {user_id} 
            left join (
                select ai_cat.idP as Activity_id
                from tblRel ai_cat
                inner join tblObj cat_obj on ai_cat.idC = cat_obj.id and cat_obj.a = {(int)Telbevex.Base.Objects.ObjTypes.RelActivityInstanceUserCategoryExtended}
                inner join tblDat cat_dat on cat_dat.idO = cat_obj.id and cat_dat.idA = {(int)Telbevex.Base.Objects.RelActivityInstanceUserCategoryExtended.SysAttId.CategoryTag}
                inner join (
                    select user_cat_dat.v as UserCategory
                    from tblRelTelbevexToObj ro
                    inner join tblObj user_ext on ro.Obj_id = user_ext.id and user_ext.a = {(int)Telbevex.Base.Objects.ObjTypes.RelParentUserExtended}
                    inner join tblDat user_cat_dat on user_cat_dat.idO = user_ext.id and user_cat_dat.idA = {(int)Telbevex.Base.Objects.RelParentUserExtended.SysAttId.CategoryTag}
                    where user_ext.c = {user_id}
                        and user_cat_dat.v is not null and user_cat_dat.v <> ''
                ) user_cats on cat_dat.v = user_cats.UserCategory
                where ai_cat.rtA = {(int)Telbevex.Base.Rel.RelTypes.ActivityInstance_UserCategory}
            ) AS category_ai on t1.Activity_id = category_ai.Activity_id
            where assignee_ai.idC is NULL AND category_ai.Activity_id is NULL;";            

            dbAE.ExNq(spCall, 30, true);
        }
    }
}
