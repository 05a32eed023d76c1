/*
 * Builds a bitmask condition on ai.e and passes it as text to the alerts exclusion procedure.
 */
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_BuildExclude_Alerts
    {
        public static void Go(DbConn dbAE, string tempTableRef_noHashes, int alertsFlag)
        {
            string alert_where;
            if (alertsFlag > 0)
            {
                // For alertsFlag 6 the text is "(ai.e & 6 <> 6)", which is true unless both bits 2
                // and 4 are set.
                alert_where = $" (ai.e & {alertsFlag} <> {alertsFlag}) ";
            }
            else
            {
                // A zero or negative flag falls back to three separate bit tests, each true only
                // when its bit is clear.
                alert_where = " (ai.e & 2 <> 2) and (ai.e & 4 <> 4) and (ai.e & 16 <> 16) ";
            }

            string spCall = $"exec spPivot_BuildExclude_Alerts2 '##{tempTableRef_noHashes}', '{alert_where}'";
            dbAE.ExNq(spCall, 30, true);
        }
    }
}
