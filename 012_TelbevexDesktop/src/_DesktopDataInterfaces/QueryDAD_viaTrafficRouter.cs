/*
 * Implements QueryDAD_Base by forwarding every call to SpreadSheetQueryDADCalls over the
 * GeneralContext.pipeDAD connection. Unlike the AE query class, it keeps no table reference of its
 * own: callers pass the temporary table name on each call, from BuildTable through DropTempTables.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop._DesktopDataInterfaces
{
    public class QueryDAD_viaTrafficRouter : Telbevex.Ext.ADO.DataInterfaces.QueryDAD_Base
    {
        /// <summary>
        /// Returns the router's int result unchanged.
        /// </summary>
        public override async Task<int> BuildTable(string tempTable, List<int> ids)
        {
            return await Telbevex.TrafficRouter.DesktopDAD.SpreadSheetQueryDADCalls.BuildTable(Telbevex.Desktop.GeneralContext.pipeDAD, tempTable, ids);
        }
        public override async Task<Base.CompositeObjects.Tuples.Tuple2_ListExternalAttributeRowPivotEs> GetEarlyAndFinalResults(string tempTableRef)
        {
            return await Telbevex.TrafficRouter.DesktopDAD.SpreadSheetQueryDADCalls.GetEarlyAndFinalResults(Telbevex.Desktop.GeneralContext.pipeDAD, tempTableRef);
        }
        /// <summary>
        /// Forwards to the router's GetFinalResults; the Step9 name belongs to the overridden base
        /// member.
        /// </summary>
        public override async Task<Base.PivotData.PivotEs> Step9_GetFinalResultsAsync(string tempTableRef)
        {
            return await Telbevex.TrafficRouter.DesktopDAD.SpreadSheetQueryDADCalls.GetFinalResults(Telbevex.Desktop.GeneralContext.pipeDAD, tempTableRef);
        }
        public override async Task AddAndRemoveColumns(string tempTableRef, List<Base.DataResults.SpreadsheetQuery.QueryAttributeBase> needToRemove, List<Base.DataResults.SpreadsheetQuery.QueryAttributeBase> needToAdd)
        {
            await Telbevex.TrafficRouter.DesktopDAD.SpreadSheetQueryDADCalls.AddAndRemoveColumns(Telbevex.Desktop.GeneralContext.pipeDAD, tempTableRef, needToRemove, needToAdd);
        }
        public override async Task DropTempTables(string tempTableRef)
        {
            await Telbevex.TrafficRouter.DesktopDAD.SpreadSheetQueryDADCalls.DropTempTables(Telbevex.Desktop.GeneralContext.pipeDAD, tempTableRef);
        }
    }
}
