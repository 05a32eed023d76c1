/*
 * Runs the WBS exclusion procedure on a caller-named '##' table for one project or team id.
 */
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_BuildExclude_WBS
    {
        public static void Go(DbConn dbAE, string tempTableRef_noHashes, int Proj_or_Team_AE_id)
        {
            string spCall = $"exec spPivot_BuildExclude_WBS '##{tempTableRef_noHashes}', {Proj_or_Team_AE_id}";
            dbAE.ExNq(spCall, 30, true);
        }
    }
}
