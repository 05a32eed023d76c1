/*
 * Applies an action-in-date exclusion to a caller-named '##' table, passing the category as its
 * enum integer and two dates that arrive as tick strings.
 */
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
    public static class spPivot_BuildExclude_ActionInDate
    {
        public static void Go(DbConn dbAE, 
                              string tempTableRef_noHashes, 
                              PivotTreeFilter.ShowActionInDateCategories cat,
                              string date1ticks, string date2ticks)
        {
            // Both strings are parsed first, so non-numeric or out-of-range text throws before
            // anything is sent.
            long date1 = long.Parse(date1ticks);
            long date2 = long.Parse(date2ticks);
            string spCall = $"exec spPivot_BuildExclude_ActionInDate '##{tempTableRef_noHashes}', {(int)cat}, {date1}, {date2}";
            dbAE.ExNq(spCall, 30, true);
        }
    }
}
