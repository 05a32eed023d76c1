/*
 * Fetches recent work items for a user and team through a stored procedure and turns each row into
 * an ActivityInstance.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.SP
{
    public static class spMobileUser_RecentWorkHistory
    {
        /// <summary>
        /// Context: Context 6 = 'My Unresolved Alerts'; Context 8 = 'My Un-started RFI's';
        /// </summary>
        public static IEnumerable<ActivityInstance> Go(DbConn dbAE,
                                                       int    teamAE_id,
                                                       int    user_id,
                                                       int    context)
        {
            // Only contexts 6 and 8 reach the database; any other value falls through and returns
            // null without running a query.
            switch (context)
            {
                case 6: // #For #Alert
                case 8: // #For #RFI
                    List<ActivityInstance> results = new List<ActivityInstance>();
                    string sql = $"exec spMobileUser_RecentWorkHistory {teamAE_id}, {user_id}, {context}";
                    DataTable dt = dbAE.ExDt(sql);
                    // An empty result gives null rather than an empty list, so callers must check
                    // for null in both cases.
                    if (dt == null || dt.Rows.Count == 0) { return null; }
                    foreach (DataRow dr in dt.Rows)
                    {
                        ActivityInstance ai = EActivityInstance.GetNewObj(dr);
                        // The object's modified time is overwritten with the row's ChangeTicks,
                        // which must be a bigint for the long cast to succeed.
                        long changeTicks = (long)dr["ChangeTicks"];
                        ai.LastModifiedDateTicks = changeTicks;
                        results.Add(ai);
                    }
                    return results;
            }

            return null;
        }
    }
}
