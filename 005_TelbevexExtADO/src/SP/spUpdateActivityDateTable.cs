/*
 * Refreshes the activity date table either for all activities or for a chosen set, which is passed
 * to the procedure through a global temporary table.
 */
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;

namespace Telbevex.Ext.ADO.SP
{
    public static class spUpdateActivityDateTable
    {
        public static void Go_AllActivities(DbConn dbAE)
        {
            // An empty table name is passed for the all-activities case.
            string spCall = $"exec spUpdateActivityDateTableForActivities '' ";
            dbAE.ExNq(spCall, 30, true);
        }

        public static void Go_SpecificActivities(DbConn dbAE, List<int> Activity_ids)
        {
            Random r        = new Random();
            // The suffix lies between 10000000 and 99999998, giving names such as
            // ##AE_DateUpdate_12345678.
            string tempName = $"##AE_DateUpdate_{r.Next(10000000, 99999999)}";

            string sql = $"create table {tempName} (Activity_id int)";

            dbAE.ExNq(sql);

            foreach (int id in Activity_ids)
            {
                // Zero and negative ids are skipped, and a duplicate id is inserted once per
                // occurrence, each in its own statement.
                if (id > 0)
                {
                    sql = $"insert into {tempName} (Activity_id) values ({id}) ";
                    dbAE.ExNq(sql);
                }
            }

            sql = $"exec spUpdateActivityDateTableForActivities '{tempName}' ";
            dbAE.ExNq(sql, 30, true);

            // The table is dropped only after the procedure has run.
            sql = $"drop table {tempName} ";
            dbAE.ExNq(sql);
        }
    }
}
