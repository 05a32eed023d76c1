/*
 * Runs spBumpProjectDates with the given number and discards any result the procedure returns.
 */
using System.Data.SqlClient;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public static class spBumpProjectDates
    {
        public static void BumpProjDates(DbConn dbAE, int num)
        {
            string sql = $"exec spBumpProjectDates {num}";
            dbAE.ExNq(sql);
        }
    }
}
