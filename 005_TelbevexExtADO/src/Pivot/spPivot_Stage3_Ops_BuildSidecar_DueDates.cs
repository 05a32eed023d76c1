/*
 * Runs the due-dates sidecar procedure for a project and team as a non-query, with optional
 * call-info timestamps before and after it. The closing entry names the sidecar as ##<ref>_OpsDD.
 */
using Telbevex;
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Pivot
{
    public static class spPivot_Stage3_Ops_BuildSidecar_DueDates
    {
        public static void Go(DbConn dbAE, string tempTableRef_noHashes, int Project_id, int TeamAE_id, TrafficRouterCallInfo callinfo = null)
        {
            string spCall = $"exec spPivot_Stage3_Ops_BuildSidecar_DueDates '{tempTableRef_noHashes?.Replace("'", "''")}', {Project_id}, {TeamAE_id}";

            callinfo?.AddTimestamp(spCall);

            dbAE.ExNq(spCall, 30, true);

            callinfo?.AddTimestamp("spPivot_Stage3_Ops_BuildSidecar_DueDates executed. Sidecar: '##" + tempTableRef_noHashes + "_OpsDD'.");
        }
    }
}
