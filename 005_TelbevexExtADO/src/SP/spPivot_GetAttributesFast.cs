/*
 * Returns the attribute rows for a caller-named '##' table. The query runs synchronously, so the
 * returned task is already complete.
 */
using Telbevex.Ext.ADO.Connectivity;
using System.Data;
using System.Threading.Tasks;
namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_GetAttributesFast
    {
        public async static Task<DataTable> Go(DbConn dbAE, string tempTable)
        {
            string spCall = "exec spPivot_GetAttributesFast '##" + tempTable + "' ";
            return dbAE.ExDt(spCall);
        }
    }
}
