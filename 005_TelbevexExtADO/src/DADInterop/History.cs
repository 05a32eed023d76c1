/*
 * Returns one object's history-log rows dated at or after a tick count, newest first, with the
 * ticks converted in SQL; any query failure yields null instead of an exception.
 */
using Telbevex.Ext.ADO.Connectivity;
using System.Data;

namespace Telbevex.Ext.ADO.DADInterop
{
    public static class History
    {
        public static DataTable? GetHistorySince(DbConn dbDAD, int id, long ticks)
        {
            string sql =
                $@"
select [Date], Description
from vwHistoryLog
where id = {id}
and [Date] >= dbo.TicksToDateTime({ticks})
order by [Date] desc 
";
            try
            {
                return dbDAD.ExDt(sql, 30);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
