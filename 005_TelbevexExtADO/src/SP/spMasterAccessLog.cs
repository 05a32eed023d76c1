/*
 * Reads recent access records from the connection it is given by running spMasterAccessLog.
 * Columns are mapped by position: columns 0 to 8 go to string fields s1 to s9, and columns 9 to 13
 * go to int fields i1 to i5, through the Helpers conversions. The query and mapping run inside
 * Task.Run. The list is filled on that thread and returned only after the await, so callers never
 * see it half-filled.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Business.Admin;
using Telbevex.Base.Objects.Dad;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Newtonsoft.Json.Linq;
using Helpers = Telbevex.Base.Helpers;

namespace Telbevex.Ext.ADO.SP
{
    public static class spMasterAccessLog
    {

        public static async Task<List<RecentAccessRecord>> Go(DbConn dbTelbevex)
        {
            List<RecentAccessRecord> results = new List<RecentAccessRecord>();

            string sql = "exec spMasterAccessLog";
            await Task.Run(() =>
            {
                DataTable dt = dbTelbevex.ExDt(sql);
                // A null table leaves the list empty instead of throwing.
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        results.Add(new RecentAccessRecord()
                        {
                            s1 = Helpers.GetStringFromDataRow(dr, 0),
                            s2 = Helpers.GetStringFromDataRow(dr, 1),
                            s3 = Helpers.GetStringFromDataRow(dr, 2),
                            s4 = Helpers.GetStringFromDataRow(dr, 3),
                            s5 = Helpers.GetStringFromDataRow(dr, 4),
                            s6 = Helpers.GetStringFromDataRow(dr, 5),
                            s7 = Helpers.GetStringFromDataRow(dr, 6),
                            s8 = Helpers.GetStringFromDataRow(dr, 7),
                            s9 = Helpers.GetStringFromDataRow(dr, 8),
                            i1 = Helpers.GetIntFromDataRowObject(dr[9]),
                            i2 = Helpers.GetIntFromDataRowObject(dr[10]),
                            i3 = Helpers.GetIntFromDataRowObject(dr[11]),
                            i4 = Helpers.GetIntFromDataRowObject(dr[12]),
                            i5 = Helpers.GetIntFromDataRowObject(dr[13])
                        });
                    }
                }
            });
            return results;
        }
    }
}
