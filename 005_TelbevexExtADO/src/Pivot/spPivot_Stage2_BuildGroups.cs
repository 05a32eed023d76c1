/*
 * Runs the second pivot stage procedure on a caller-named '##' table, the same kind of table the
 * first stage uses, with the same before-and-after timestamps on callinfo.
 */
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage2_BuildGroups
    {
        public static void Go(Telbevex.Ext.ADO.Connectivity.DbConn dbAE,
                      string destTableRef_noHashes, 
                      int LimitToTeamAE,
                      string AvailableActivityStates,
                      int includeAttValue,
                      int includeRulesetInfo,
                      string group_results_on_attribute,
                      TrafficRouterCallInfo callinfo = null)
        {
            // The two include flags are sent as plain integers, while AvailableActivityStates and
            // group_results_on_attribute are wrapped in single quotes; their order must match the
            // procedure's parameter order.
            string spCall = $"exec spPivot_Stage2_BuildGroups '##{destTableRef_noHashes}', {LimitToTeamAE}, " + 
                            $"'{AvailableActivityStates}', " +
                            $"{includeAttValue}, {includeRulesetInfo}, '{group_results_on_attribute}'";

            callinfo?.AddTimestamp(spCall);

            dbAE.ExNq(spCall, 30, true);

            callinfo?.AddTimestamp("spPivot_Stage2_BuildGroups executed. Temp table: '##" + destTableRef_noHashes + "'.");
        }
    }
}
