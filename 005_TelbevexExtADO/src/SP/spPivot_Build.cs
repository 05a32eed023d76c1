/*
 * Builds the whole pivot temporary table in one stored procedure call. Its parameters are exactly
 * the union of the parameters of the two stage wrappers.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System;

namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_Build
    {
        /// <summary>
        /// The Obsolete attribute makes every call site raise a warning, while the method itself
        /// still works unchanged.
        /// </summary>
        [Obsolete("spPivot_Build wrapper is deprecated. Use Telbevex.Ext.ADO.Pivot.spPivot_Stage1_BuildFilter and Telbevex.Ext.ADO.Pivot.spPivot_Stage2_BuildGroups (orchestrated by Telbevex.Ext.ADO.Pivot.PivotBuilder) instead. Kept for one release for backwards compatibility. See Telbevex.Docs/Platform/platform-pivottree.md.")]
        public static void Go(Telbevex.Ext.ADO.Connectivity.DbConn dbAE,
                              string                          tempTableRef_noHashes, 
                              int                             LimitToTeamAE,
                              int                             LimitToUser,
                              string                          AvailableActivityStates,
                              int                             includeAttValue,
                              int                             includeRulesetInfo,
                              string                          levelled_where_clause,
                              string                          group_results_on_attribute,
                              TrafficRouterCallInfo callinfo = null)
        {
            // Arguments are positional: 'Piv42' becomes '##Piv42', the limits and include flags go
            // in bare, and the states, where clause and grouping attribute go in single quotes.
            string spCall = $"exec spPivot_Build '##{tempTableRef_noHashes}', {LimitToTeamAE}, {LimitToUser}, '{AvailableActivityStates}', " +
                            $"{includeAttValue}, {includeRulesetInfo}, '{levelled_where_clause}', '{group_results_on_attribute}'";

            // Timestamps before and after execution are recorded only when callinfo is supplied.
            callinfo?.AddTimestamp(spCall);

            dbAE.ExNq(spCall, 30, true);

            callinfo?.AddTimestamp("spPivot_Build executed. Temp table: '" + tempTableRef_noHashes + "'.");
        }
    }
}
