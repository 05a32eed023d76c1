/*
 * Runs the ruleset update procedure with no arguments.
 */
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
    public static class spUpdateRulesets
    {
        public static void Go(DbConn dbAE)
        {
            string spCall = $"exec spUpdateRulesets ";
            dbAE.ExNq(spCall, 30, true);
        }
    }
}
