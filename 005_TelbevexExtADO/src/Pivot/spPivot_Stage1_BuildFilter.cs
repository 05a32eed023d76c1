/*
 * Runs the first pivot stage procedure against a global temporary table named by the caller. The
 * caller passes the name without '##', so 'Piv42' is sent as '##Piv42'. When callinfo is set, the
 * SQL text is timestamped before execution and a completion note after it.
 */
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage1_BuildFilter
    {
        public static void Go(Telbevex.Ext.ADO.Connectivity.DbConn dbAE,
                      string destTableRef_noHashes, 
                      int LimitToTeamAE,
                      int LimitToUser,
                      string AvailableActivityStates,
                      string levelled_where_clause,
                      TrafficRouterCallInfo callinfo = null)
        {
            // Arguments are positional: strings go in single quotes and integers go in bare.
            string spCall = $"exec spPivot_Stage1_BuildFilter '##{destTableRef_noHashes}', {LimitToTeamAE}, {LimitToUser}, '{AvailableActivityStates}', '{levelled_where_clause}'";

            callinfo?.AddTimestamp(spCall);

            dbAE.ExNq(spCall, 30, true);

            callinfo?.AddTimestamp("spPivot_Stage1_BuildFilter executed. Temp table: '##" + destTableRef_noHashes + "'.");

      
        }
    }
}
