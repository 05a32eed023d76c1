/*
 * Loads user report rows for a project or team from a stored procedure into a typed list.
 */
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.SP
{
    public static class spProjectUserReport
    {
        /// <summary>
        /// Only the enum's integer value, 1 or 2, reaches the procedure.
        /// </summary>
        public enum Contexts { Proj = 1, Team = 2 }

        public async static Task<List<spProjectUserReport_Row>> Go(DbConn dbTelbevex, int proj_id, Contexts context)
        {
            var ret_A = new List<spProjectUserReport_Row>();

            string sql = $"exec spProjectUserReport2 {proj_id}, {(int)context}";

            DataTable dt = dbTelbevex.ExDt(sql);

            // No rows give null rather than an empty list.
            if (dt == null || dt.Rows.Count == 0) { return null; }

            foreach (DataRow r in dt.Rows)
            {
                spProjectUserReport_Row item = new spProjectUserReport_Row();
                // Columns are read by position except LastLoggedIn, so the procedure's column
                // order must stay fixed. Column 1 is never read by position.
                item.d = r.GetStringFromDataRow(0); // User D
                item.LastLoggedIn = r.GetDateFromDataRow("LastLoggedIn");
                item.Team = r.GetStringFromDataRow(2);
                item.Status = r.GetStringFromDataRow(3);
                item.Role = r.GetStringFromDataRow(4);
                item.Email = r.GetStringFromDataRow(5);
                item.Version = r.GetStringFromDataRow(6);

                ret_A.Add(item);
            }



            return ret_A;
        }
    }
}
