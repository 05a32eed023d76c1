/*
 * Drops a temp table at most once per entry in the pipeline's active_temp_tables. Removing the
 * reference from that tracking set comes first. Only a successful removal goes on to refresh the
 * token and send the drop, either through the service API or straight through ADO, depending on
 * the pipeline's ConnMethod.
 */
using Telbevex.Base.Attributes;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.TrafficRouter.BaseCore.A2B_Core;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;



namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// All Calls (AE-AE Only) in Dp that are pertinent to Temp Tables.
    /// </summary>
    public static class TempTableCalls
    {
        /// <summary>
        /// Call for DropTempTable_PUT.
        /// </summary>
        public static async Task DropTheTempTableAsync(PipelineDesktopAE pipeline, string TempTableRef, string debugSource)
        {
            // Removing from the tracking set before the drop acts as a guard. A second call with
            // the same reference finds nothing to remove and returns without touching the
            // database.
            bool keepDroppingTableGoing = pipeline.active_temp_tables.Remove(TempTableRef, debugSource);
            if (keepDroppingTableGoing == false)
            {
                // A missed removal is logged only when the Desktop_TempTableUpDown debug flag is
                // set. Otherwise it returns quietly.
                if (pipeline.debugConstants.Desktop_TempTableUpDown == true)
                    pipeline.WriteToLog("Temp table " + TempTableRef + " was not found in active_temp_tables. It may have been removed already. Source: " + debugSource);
                return;
            }



            if (pipeline == null) throw new ArgumentNullException();
            // The token is refreshed before either connection path runs.
            await pipeline.RefreshTokenIfNeeded();
            if (pipeline.debugConstants.Desktop_TempTableUpDown == true) pipeline.WriteToLog("Dropping temp table " + TempTableRef + " for source: " + debugSource);
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Service:
                    {
                        await Task.Run(() => { return pipeline.api.DropTempTable_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,  TempTableRef); });
                        break;
                    }
                case PipelineBase.ConnMethods.Direct:
                    {
                        await Task.Run(() => { return Telbevex.Ext.ADO.RawSQL.TempTable_Ops.DropTheTempTable(pipeline.db, TempTableRef); });
                        break;
                    }
                // A ConnMethod other than Service or Direct throws. By then the reference has
                // already left active_temp_tables.
                default:
                    throw new InvalidOperationException();
            }

        }
    }
}
