/*
 * Drops a global temporary table given its name without '##'. A null name returns at once, and IF
 * EXISTS lets a missing table pass without an error.
 */
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.RawSQL
{
    public static class TempTable_Ops
    {
        public static async Task DropTheTempTable(DbConn dbAE, string TempTableRef)
        {
            if (TempTableRef is null) { return; }

            try
            {
                string sql = $"DROP TABLE IF EXISTS ##{TempTableRef}";
                // The statement runs on a thread-pool task, so the awaiting caller is not blocked
                // while it executes.
                await Task.Run(() => { return dbAE.ExNq(sql); });
            }
            finally
            {
                TempTableRef = null;
            }
        }
    }
}
