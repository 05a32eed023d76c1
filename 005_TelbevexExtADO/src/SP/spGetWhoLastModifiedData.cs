/*
 * Runs spGetWhoLastModifiedData for one id and turns each row into a record of the data id, when
 * it was last modified and the name and id of the user who did it.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Business.Admin;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public class spGetWhoLastModifiedData
    {
        public static async Task<List<spGetWhoLastModifiedData_Row>> Go(DbConn dbAE, int id)
        {
            string sql = $"exec spGetWhoLastModifiedData {id}";
            return await (addToList(dbAE, sql));
        }

        private static async Task<List<spGetWhoLastModifiedData_Row>> addToList(DbConn dbAE, string sql)
        {
            // ExDt is run inside Task.Run, so the caller awaits a pool thread while the query
            // runs.
            DataTable dt = await Task.Run(() => dbAE.ExDt(sql));

            List<spGetWhoLastModifiedData_Row> resultList = new List<spGetWhoLastModifiedData_Row>();

            foreach (DataRow dr in dt.Rows)
            {
                // DBNull in LastModified, UserName or UserId comes back as null.
                resultList.Add(new spGetWhoLastModifiedData_Row(
                   (int)dr["idD"]
                   , dr.IsNull("LastModified") ? null : (DateTime?)dr["LastModified"]
                   , dr.IsNull("UserName") ? null : (string)dr["UserName"]
                   , dr.IsNull("UserId") ? null : (int?)dr["UserId"]
                   ));
            }

            return resultList;
        }


    }
}
