/*
 * Runs the spDefragIndexes procedure, passing 600 as the second argument to ExNq, and returns no
 * result.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public static class spDefragIndexes
    {
        public static async Task Go(DbConn dbAE)
        {
            string sql = "exec spDefragIndexes ";
            dbAE.ExNq(sql, 600);
        }
    }
}
