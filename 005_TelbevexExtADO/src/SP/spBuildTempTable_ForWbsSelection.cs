/*
 * Runs spBuildTempTable_ForWbsSelection with the user, pivot table ref and comma-joined parent
 * ids. It returns the ref of the table that was built, which is the user id followed by "_ForWbs";
 * user 42 gives "42_ForWbs".
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public static class spBuildTempTable_ForWbsSelection
    {
        public static async Task<string> Go(DbConn dbAE, int user_id, string pivot_table_ref, List<int> parent_ids)
        {
            string sql = $"exec spBuildTempTable_ForWbsSelection {user_id}, '{pivot_table_ref?.Replace("'", "''")}', '{string.Join(",", parent_ids)}'";
            dbAE.ExNq(sql);
            return $"{user_id}_ForWbs";
        }
    }
}
