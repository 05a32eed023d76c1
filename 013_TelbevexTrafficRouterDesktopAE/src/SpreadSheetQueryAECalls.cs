/*
 * Each public method here runs one spreadsheet-query operation over the TrafficRouter. The method
 * builds a route object from the pipeline and its arguments, awaits the route's Go, and then
 * passes the route's callinfo to ThrowIfFailed, so a failure the route recorded becomes an
 * exception for the caller. BuildTempTable returns a string. The other methods take that kind of
 * value as tempTableRef, add or remove columns on it, read what it offers, and finally load the
 * query results. List-returning calls give back an empty list instead of null.
 */
using Telbevex.Base.Attributes;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using System.ComponentModel.Design;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using System.Collections.Concurrent;
using System.Data.SqlTypes;
using Telbevex.Base;



namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// All Calls (AE-AE Only) in Dp that are pertinent to Spreadsheet/Excel processing.
    /// </summary>
    public static class SpreadSheetQueryAECalls
    {
        // Turns a failure recorded in the call info into an exception,
        // carrying the last message as detail.
        private static void ThrowIfFailed(TrafficRouterCallInfo callinfo, string operation)
        {
            // A null callinfo, or one without exceptionEncountered set, passes silently. Only a
            // recorded failure throws.
            if (callinfo != null && callinfo.exceptionEncountered)
            {
                // Only the last message is used as detail. For example, msgs of ["a","b"] with
                // operation "BuildTempTable" gives "BuildTempTable failed via TrafficRouter. b". A
                // null or empty msgs list gives "(no detail)".
                string msg = (callinfo.msgs != null && callinfo.msgs.Count > 0)
                    ? callinfo.msgs[callinfo.msgs.Count - 1]
                    : "(no detail)";
                throw new Exception(operation + " failed via TrafficRouter. " + msg);
            }
        }

        /// <summary>
        /// Call for BuildTempTable.
        /// </summary>
        public static async Task<string> BuildTempTable(PipelineDesktopAE pipeline, string sourceActivityTable, int teamAE_id)
        {
            // Only this method checks its table argument. The other methods pass tempTableRef to
            // their routes without checking it.
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            if (string.IsNullOrEmpty(sourceActivityTable)) throw new ArgumentException("Invalid spreadsheet reference (sourceActivityTable was empty).", nameof(sourceActivityTable));

            BuildSpreadsheetTempTableRoute route = new BuildSpreadsheetTempTableRoute(pipeline, sourceActivityTable, teamAE_id);
            // Go has to finish before ThrowIfFailed runs, because the failure flag and messages
            // are only in callinfo after the route has run.
            string ret = await route.Go();
            // The check runs after ret is assigned, so a failed call throws and never hands back
            // whatever Go returned.
            ThrowIfFailed(route.callinfo, "BuildTempTable");
            return ret;
        }


        /// <summary>
        /// Call for FindAllAvailableDataAtts.
        /// </summary>
        public static async Task<List<Telbevex.Base.Objects.DataAtt>> FindAllAvailableDataAtts(PipelineDesktopAE pipeline, string tempTableRef)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));

            FindAllAvailableDataAttsRoute route = new FindAllAvailableDataAttsRoute(pipeline,tempTableRef);
            List<Telbevex.Base.Objects.DataAtt> ret = await route.Go();
            ThrowIfFailed(route.callinfo, "FindAllAvailableDataAtts");
            // A null result from a successful route becomes an empty list, so callers can loop
            // over it without a null check.
            if (ret == null) ret = new List<Telbevex.Base.Objects.DataAtt>();
            return ret;
        }


        /// <summary>
        /// Call for FindAllPertinentPlannedRulesets.
        /// </summary>
        public static async Task<List<Telbevex.Base.Objects.ActivityRuleset>> FindAllPertinentPlannedRulesets(PipelineDesktopAE pipeline, string tempTableRef)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));

            FindAllPertinentPlannedRulesetsRoute route = new FindAllPertinentPlannedRulesetsRoute(pipeline, tempTableRef);
            List<Telbevex.Base.Objects.ActivityRuleset> ret = await route.Go();
            ThrowIfFailed(route.callinfo, "FindAllPertinentPlannedRulesets");
            // A null result becomes an empty list here too, the same as FindAllAvailableDataAtts.
            if (ret == null) ret = new List<Telbevex.Base.Objects.ActivityRuleset>();
            return ret;
        }

        /// <summary>
        /// Call for LoadFinalResults.
        /// </summary>
        public static async Task<QueryResults> LoadFinalResultsAsync(PipelineDesktopAE pipeline,  List<QueryAttributeBase> qabs, string tempTableRef)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));

            LoadSpreadsheetFinalResultsRoute route = new LoadSpreadsheetFinalResultsRoute(pipeline, qabs, tempTableRef);
            // Unlike the list calls, this one is not normalized: a null from Go is returned as
            // null when no failure was recorded.
            QueryResults ret = await route.Go();
            ThrowIfFailed(route.callinfo, "LoadFinalResults");
            return ret;
        }

        /// <summary>
        /// Call for AddGeneralDataColumn.
        /// </summary>
        public static async Task AddGeneralDataColumn(PipelineDesktopAE pipeline, int proj_id, int teamAE_id, string tempTableRef, int gd_id)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            // The constructor takes tempTableRef first, then proj_id, teamAE_id and gd_id, which
            // is a different order from this method's own parameters.
            AddGeneralDataColumnRoute route = new AddGeneralDataColumnRoute(pipeline, tempTableRef, proj_id, teamAE_id, gd_id);
            // Go returns nothing the caller uses. Success is judged only by the callinfo check
            // that follows.
            await route.Go();
            ThrowIfFailed(route.callinfo, "AddGeneralDataColumn");
        }


        /// <summary>
        /// Call for AddPlannedColumn.
        /// </summary>
        public static async Task AddPlannedColumn(PipelineDesktopAE pipeline, string tempTableRef, int rs_id)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            AddPlannedColumnRoute route = new AddPlannedColumnRoute(pipeline,tempTableRef,rs_id);
            await route.Go();
            ThrowIfFailed(route.callinfo, "AddPlannedColumn");
        }



        /// <summary>
        /// Call for AddTemplateAttributeDataColumn.
        /// </summary>
        public static async Task AddTemplateAttributeDataColumn(PipelineDesktopAE pipeline,string tempTableRef, int da_id)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            AddTemplateAttributeDataColumnRoute route = new AddTemplateAttributeDataColumnRoute(pipeline, tempTableRef, da_id);
            await route.Go();
            ThrowIfFailed(route.callinfo, "AddTemplateAttributeDataColumn");
        }


        /// <summary>
        /// Call for RemoveColumn.
        /// </summary>
        public static async Task RemoveColumn(PipelineDesktopAE pipeline, string tempTableRef, int colType, int param1)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            // colType and param1 go to the route unchanged. No range or meaning is checked at this
            // level.
            RemoveSpreadsheetColumnRoute route = new RemoveSpreadsheetColumnRoute(pipeline, tempTableRef, colType, param1);
            await route.Go();
            ThrowIfFailed(route.callinfo, "RemoveColumn");
        }
    }
}
