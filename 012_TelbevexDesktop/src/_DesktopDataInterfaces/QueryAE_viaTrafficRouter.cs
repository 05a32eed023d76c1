/*
 * Implements QueryAE_Base by forwarding each operation over the GeneralContext.pipeAE connection,
 * to SpreadSheetQueryAECalls or, for system data records, to ObjCalls. The only state the class
 * keeps is tempTableRef. BuildTempTable stores it, and the column, attribute, ruleset and result
 * calls pass it back. BuildTempTable therefore has to complete before those calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.DataInterfaces;
using Telbevex.TrafficRouter.DesktopAE;

namespace Telbevex.Desktop._DesktopDataInterfaces
{
    public class QueryAE_viaTrafficRouter : QueryAE_Base
    {
        public QueryAE_viaTrafficRouter(int user_id) : base(user_id)
        {
            // Stays null until BuildTempTable runs; calls made earlier pass null to the router.
            tempTableRef = null;
        }

        public async override Task BuildTempTable(int teamAE_id, string sourceActivityTable)
        {
            tempTableRef = await SpreadSheetQueryAECalls.BuildTempTable(Telbevex.Desktop.GeneralContext.pipeAE, sourceActivityTable, teamAE_id);
        }
        public async override Task<List<DataAtt>> FindAllAvailableDataAtts()
        {
            return await SpreadSheetQueryAECalls.FindAllAvailableDataAtts(Telbevex.Desktop.GeneralContext.pipeAE, tempTableRef);
        }
        public async override Task<List<ActivityRuleset>> FindAllPertinentPlannedRulesets()
        {
            return await SpreadSheetQueryAECalls.FindAllPertinentPlannedRulesets(Telbevex.Desktop.GeneralContext.pipeAE, tempTableRef);
        }

        /// <summary>
        /// Uses no tempTableRef, so it does not depend on BuildTempTable.
        /// </summary>
        public async override Task<List<DataAtt>> GetSystemDataRecs(Obj o)
        {
            return await ObjCalls.GetSystemDataRecs(Telbevex.Desktop.GeneralContext.pipeAE, o);
        }

        public async override Task<QueryResults> LoadFinalResultsAsync( List<QueryAttributeBase> qabs)
        {
            return await SpreadSheetQueryAECalls.LoadFinalResultsAsync(Telbevex.Desktop.GeneralContext.pipeAE, qabs, tempTableRef);
        }
        /// <summary>
        /// The router call takes the project and team ids ahead of the table reference and the
        /// general-data id last, which is a different order from this method's parameters.
        /// </summary>
        public async override Task AddGeneralDataColumn(int gd_id, int proj_id, int teamAE_id)
        {
            await SpreadSheetQueryAECalls.AddGeneralDataColumn(Telbevex.Desktop.GeneralContext.pipeAE, proj_id, teamAE_id, tempTableRef, gd_id);
        }
        public async override Task AddPlannedColumn(int rs_id)
        {
            await SpreadSheetQueryAECalls.AddPlannedColumn(Telbevex.Desktop.GeneralContext.pipeAE, tempTableRef, rs_id);
        }

        public async override Task AddTemplateAttributeDataColumn(int da_id)
        {
            await SpreadSheetQueryAECalls.AddTemplateAttributeDataColumn(Telbevex.Desktop.GeneralContext.pipeAE, tempTableRef, da_id);
        }
        /// <summary>
        /// colType and param1 are passed through unchanged as plain ints.
        /// </summary>
        public async override Task RemoveColumn(int colType, int param1)
        {
            await SpreadSheetQueryAECalls.RemoveColumn(Telbevex.Desktop.GeneralContext.pipeAE, tempTableRef, colType, param1);
        }
    }

}
