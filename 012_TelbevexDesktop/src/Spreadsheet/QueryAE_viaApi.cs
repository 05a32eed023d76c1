/*
 * Runs each spreadsheet query step as a call on Tools.AE, keyed by the temp table reference that
 * BuildTempTable stores. BuildTempTable has to run first, since the find, load and column calls
 * all pass tempTableRef, and the constructor sets that to null. The column add and remove calls
 * change that backend table, so results loaded afterwards reflect them.
 */
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Spreadsheet
{
    public class QueryAE_viaApi : QueryAE_Base
    {
        public QueryAE_viaApi(int user_id) : base(user_id)
        {
            // This stays null until BuildTempTable returns, so any call made earlier passes null
            // as the table reference.
            tempTableRef = null;
        }

        public override async Task BuildTempTable(int teamAE_id, string sourceActivityTable)
        {
            tempTableRef = await Tools.AE.BuildSpreadsheetTempTableAsync(teamAE_id, sourceActivityTable);
        }

        public override async Task<List<DataAtt>> FindAllAvailableDataAtts()
        {
            return await Tools.AE.FindAllAvailableSpreadsheetDataAttsAsync(tempTableRef);
        }

        public override async Task<List<ActivityRuleset>> FindAllPertinentPlannedRulesets()
        {
            return await Tools.AE.FindAllPertinentSpreadsheetPlannedRulesetsAsync(tempTableRef);
        }

        public override async Task<List<DataAtt>> GetSystemDataRecs(Obj o)
        {
            // GetSystemDataRecsAsync is called on the DomainTools type, so Tools.AE is cast to it;
            // the cast throws if Tools.AE is any other type.
            return await ((Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE).GetSystemDataRecsAsync(o);
        }
        // The final pivoted results, read through the API.
        public override async Task<QueryResults> LoadFinalResultsAsync(List<QueryAttributeBase> qabs)
        {
            return await Tools.AE.LoadSpreadsheetFinalResultsAsync(qabs, tempTableRef);
        }

        // These update the same temp table the screen reads, on the backend side.
        public override async Task AddGeneralDataColumn(int gd_id, int proj_id, int teamAE_id)
        {
            // The backend call takes its arguments in a different order: project and team first,
            // the table reference third, gd_id last.
            await Tools.AE.AddSpreadsheetGeneralDataColumnAsync(proj_id, teamAE_id, tempTableRef, gd_id);
        }

        public override async Task AddPlannedColumn(int rs_id)
        {
            await Tools.AE.AddSpreadsheetPlannedColumnAsync(tempTableRef, rs_id);
        }
        public override async Task AddTemplateAttributeDataColumn(int da_id)
        {
            await Tools.AE.AddSpreadsheetTemplateAttributeDataColumnAsync(tempTableRef, da_id);
        }

        public override async Task RemoveColumn(int colType, int param1)
        {
            // colType and param1 are passed on unchanged, so the backend call decides which column
            // they pick.
            await Tools.AE.RemoveSpreadsheetColumnAsync(tempTableRef, colType, param1);
        }
    }
}
