/*
 * Runs spBuildTempTable_Spreadsheet, which builds the spreadsheet temp table for tempTableRef from
 * a source activity table and a team.
 */
using System.Data.SqlClient;
using System;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public static class spBuildTempTable_Spreadsheet
    {

        public static async Task Go(DbConn dbAE, string SourceActivityTable, string tempTableRef, int teamAE_id)
        {
            // Quotes in both names are doubled, and a null name is sent as an empty quoted string.
            string sql = "exec spBuildTempTable_Spreadsheet '" + SourceActivityTable?.Replace("'", "''") + "', '" + tempTableRef?.Replace("'", "''") + "', " + teamAE_id.ToString();
            dbAE.ExNq(sql);
        }
    }
}
