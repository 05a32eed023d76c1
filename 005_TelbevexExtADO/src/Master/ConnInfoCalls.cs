/*
 * Creates and edits DbConnInfo records, which hold a database connection's category, server,
 * database, user and password, under a project. Add stores the new object and then links it to its
 * parent project through a Rel_Project_DbConnInfo relation. Update loads the record's system data
 * records, changes the category through AdminOnlyCalls.ObjUpdateB only when it differs, and
 * rewrites the connection values.
 */
using System.Data.SqlClient;

using Telbevex.Base;
using Telbevex.Base.Objects;

using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using static Telbevex.Base.Objects.DbConnInfo;

namespace Telbevex.Ext.ADO.Master
{
    public static class ConnInfoCalls
    {
        public async static Task<int> Add(DbConn dbTelbevex, int user_id, int parent_proj_id, DbConnInfo.Category cat, string description)
        {
            DbConnInfo ci = new DbConnInfo
            {
                B = cat,
                D = description
            };
            // The returned tuple carries the new id and the system data records. Both are copied
            // onto ci before the relation is built, because the relation needs ci.id as its child
            // id.
            var t = EObj.AddAndReturnIdAndSystemData_backendOnly(ci, dbTelbevex);
            ci.id = t.Item1;
            ci.SystemAtts = t.Item2;

            // create a relationship
            Rel_Project_DbConnInfo rel = new Rel_Project_DbConnInfo();
            rel.idC = ci.id;
            rel.idP = parent_proj_id;
            ERel.Add_backendOnly(rel, dbTelbevex, user_id);

            return ci.id;
        }

        public async static Task Update(DbConn dbTelbevex, int id, int category, string server_name_or_ip, string database_name, string user_name, string password)
        {
            if (id == 0)
            {
                throw new ArgumentOutOfRangeException("Invalid id specified.");
            }

            DbConnInfo connInfo = new DbConnInfo
            {
                id = id
            };
            // Loading first gives the current category to compare against, and the data records
            // that the updates below write to.
            connInfo.LoadAndPopulateSystemDataRecs_backendOnly(dbTelbevex);

            int user_id = 0;
            if (dbTelbevex.User != null)
            {
                user_id = dbTelbevex.User.id;

            }
            if ((DbConnInfo.Category)category != connInfo.B)
            {
                await AdminOnlyCalls.ObjUpdateB(dbTelbevex, id, category);
            }

            EDat.Update_backendOnly(connInfo.ServerInternet, dbTelbevex, server_name_or_ip, user_id);
            EDat.Update_backendOnly(connInfo.Database, dbTelbevex, database_name, user_id);
            EDat.Update_backendOnly(connInfo.User, dbTelbevex, user_name, user_id);
            // A null or empty password leaves the stored one as it is. Server, database and user
            // are always overwritten, even with empty strings.
            if (password != null && password.Length > 0)
            {
                EDat.Update_backendOnly(connInfo.Pass, dbTelbevex, password, user_id);
            }
        }

    }
}
