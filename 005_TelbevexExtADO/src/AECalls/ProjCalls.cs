using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.SP;
using Microsoft.Azure.NotificationHubs;

namespace Telbevex.Ext.ADO.AECalls
{

    public static class ProjCalls
    {
        /// <summary>
        /// Keeps the interface to device for the number of projects user have.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <returns></returns>
        public async static Task<int> GetProjectCount(DbConn dbAE)
        {
            try
            {
                var txt = $@"select count(*) from tblObj where a = {(int)ObjTypes.Project}";

                // The cast assumes count(*) returns an int, which it does in SQL Server.
                return (int)dbAE.ExSc(txt);

            }
            catch (Exception ex)
            {
                // "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }

        public async static Task<List<ActivityInstance>> GetActivitiesWithAlerts(DbConn dbAE)
        {
            try
            {
                var cSql =
                    $@"select * from vwActivityInstances where e <> 0";

                var dt = dbAE.ExDt(cSql);
                var aAIs = new List<ActivityInstance>();
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        aAIs.Add(EActivityInstance.GetNewObj(row));

                    }
                }

                return aAIs;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// This produces a list of pick lists available
        /// </summary>
        /// <param name="dbAE"></param>
        public static List<Tier1> GetLinkedPicklistAttributes(DbConn dbAE)
        {
            string sql = $@"select r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq], 
o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e] 
from tblObj o1 
inner join tblRel r0 on o1.id = r0.idP and r0.rtA = 71 
where o1.a = {(int)ObjTypes.DataAtt} and o1.c = 7 ";

            var dt = dbAE.ExDt(sql);
            List<Tier1> T1s = new List<Tier1>();
            //because we are joining tblRel on this, we are receiving multiple rows for the same attribute, as this attribute may be linked to many activities.
            foreach (DataRow row in dt.Rows)
            {
                T1s.Add(EComposite.GetNewTier1FromDataRow(dbAE, row));
            }

            return T1s;
        }

        public async static Task<Tuple<int, string>> DeleteMarkedActivities(DbConn dbAE, int user_id, bool infoOnly)
        {
            // The second argument is 1 for info only and 0 for the real delete.
            var sql = $@"exec spDeleteActivities {user_id}, ";
            if (infoOnly)
                sql += "1";
            else
                sql += "0";

            // Returns the affected-row count along with the exact SQL that was run.
            return new Tuple<int, string>(dbAE.ExNq(sql), sql);
        }

        /// <summary>
        /// Simple reparent where you just need to update the tblRel
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="new_idP"></param>
        /// <param name="idCs"></param>
        /// <returns></returns>
        public async static Task Go_SimpleReparent(DbConn dbAE, int new_idP, List<int> idCs, int source_rtA, int new_rtA)
        {
            // Only rows whose current rtA equals source_rtA are moved. An empty idCs gives "in
            // ()", which SQL rejects.
            string sql = $"update tblRel set idP = {new_idP}, rtA = {new_rtA} where idC in ({string.Join(",", idCs)}) and rtA = {source_rtA}";
            dbAE.ExNq(sql);
        }
    }
}
