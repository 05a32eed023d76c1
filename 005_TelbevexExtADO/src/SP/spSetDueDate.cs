/*
 * Sets due dates on a list of activities through a stored procedure, then refreshes their date
 * table entries.
 */
using Telbevex.Ext.ADO.Connectivity;
using System;

namespace Telbevex.Ext.ADO.SP
{
    public static class spSetDueDate
    {
        public static void Go(
            DbConn dbAE,
            int user_id,
            string activity_ids,
            int yy,
            int mm,
            int dd,
            int proj_id,
            int Proj_or_TeamAE_id,
            string comment)
        {
            string spCall;
            // Single quotes are doubled so the text fits inside a SQL literal; a null stays null
            // and is formatted as ''.
            string safeIds     = activity_ids?.Replace("'", "''");
            string safeComment = comment?.Replace("'", "''");

            if (yy > 0)
            {
                spCall = $"exec spSetDueDate {user_id}, '{safeIds}', {yy}, {mm}, {dd}, {proj_id}, {Proj_or_TeamAE_id}, '{safeComment}'";
            }
            else
            {
                // When yy is zero or less, the user and all date parts are sent as 0.
                spCall = $"exec spSetDueDate 0, '{safeIds}', 0, 0, 0, {proj_id}, {Proj_or_TeamAE_id}, '{safeComment}'";
            }

                dbAE.ExNq(spCall, 30, true);
            // The refresh parses the unquoted activity_ids and runs only after the procedure call
            // returns without throwing.
            spUpdateActivityDateTable.Go_SpecificActivities(dbAE, Helpers.GetIntListFromString(activity_ids));
            
            
        }
    }
}
