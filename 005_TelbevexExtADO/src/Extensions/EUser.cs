/*
 * Finds User objects in two databases. In the Telbevex database it uses the vwUsers and
 * vwActiveDirectoryUsers views or an attribute value match; in the AE database it matches tblObj
 * rows of the User type on column C. Lookups that expect one user return null when nothing matches
 * and throw when more than one row matches, except GetTelbevexUserFromTelbevexId, which takes the
 * first row. Users are built from a view row with its system data through GetNewObj, from a bare
 * tblObj row, or by id through EObj.GetNewObj.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EUser
    {
        /// <summary>
        /// The row must hold both the object columns and the system data columns, because both EObj
        /// calls read the same row.
        /// </summary>
        public static User GetNewObj(DataRow dr)
        {
            var user = (User)EObj.GetNewObjFromDataRow(null, dr);
            EObj.PopulateSystemDataRecs_with_idD(user, dr);
            return user;
        }

        public static User GetActiveDirectoryUser(this User thisUser, DbConn conn)
        {
            // Matches the Windows account running this process, not thisUser. Quotes are doubled
            // so a name containing an apostrophe stays a single string literal.
            string q = "select id from vwActiveDirectoryUsers ";
            q += "where Username = '" + Environment.UserName.Replace("'", "''") + "' and Domain = '" + Environment.UserDomainName.Replace("'", "''") + "'";

            DataTable dt = conn.ExDt(q);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            if (dt.Rows.Count > 1)
            {
                throw (new Exception("Duplicate user entries For user '" + Environment.UserDomainName + @"\" + Environment.UserName + "'."));
            }

            // Only the id comes from the view; the user and its system data are then loaded from
            // the database by that id.
            var user = (User)EObj.GetNewObj(conn, (int)dt.Rows[0][0]);
            EObj.LoadAndPopulateSystemDataRecs_backendOnly(user, conn);

            return user;
        }

        public static List<User> GetAEUsersFromTelbevexIds(DbConn dbAE, string telbevex_ids)
        {
            var ids = new List<int>();
            // Spaces are trimmed and non-numeric parts are skipped, so "12, x,7" gives [12, 7]. A
            // null or empty string gives no ids.
            foreach (string part in (telbevex_ids ?? string.Empty).Split(','))
            {
                if (int.TryParse(part.Trim(), out int id))
                {
                    ids.Add(id);
                }
            }

            // Returns null rather than an empty list, both here and when no rows match, so callers
            // must check for null.
            if (ids.Count == 0)
            {
                return null;
            }

            // Column C of a user object holds the Telbevex id it was copied from.
            string q = $"select * from tblObj where a = {(int)ObjTypes.User} and C in ({string.Join(",", ids)})";

            var dt = dbAE.ExDt(q);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            var users = new List<User>();
            foreach (DataRow r in dt.Rows)
            {
                // Built from the tblObj row alone, without the system data that GetNewObj adds
                // from view rows.
                users.Add((User)EObj.GetNewObjFromDataRow(null, r));
            }

            return users;
        }

        public static User GetAEUserFromTelbevexId(this DbConn dbAE, int telbevex_id)
        {
            string q = $"select * from tblObj where a = {(int)ObjTypes.User} and C = {telbevex_id}";

            var dt = dbAE.ExDt(q);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            if (dt.Rows.Count > 1)
            {
                throw (new Exception($"Duplicate user entries For user c '{telbevex_id}'"));
            }

            return (User)EObj.GetNewObjFromDataRow(null, dt.Rows[0]);
        }

        public static User GetTelbevexUserFromTelbevexId(DbConn dbTelbevex, int telbevex_id)
        {
            string q = $"select * from vwUsers where id = {telbevex_id}";

            var dt = dbTelbevex.ExDt(q);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            // There is no duplicate check here; when several rows come back, the first one is
            // used.
            return GetNewObj(dt.Rows[0]);
        }

        public static User GetCloudUserByAzureActiveDirectory_idKey(this DbConn dbTelbevex, string AAD_idKey)
        {
            if (AAD_idKey == null || AAD_idKey.Length == 0)
                throw new ArgumentException("Invalid AAD Key");

            // A fresh User is made only to reach its first system attribute, whose id and C form
            // the DataRec template that is matched against the key value.
            User u = new User();
            var att = u.SystemAtts[0];

            var matches = EDat.LoadMatchesForAdtV_backendOnly(new DataRec(att.id, 0, att.C, AAD_idKey), dbTelbevex);
            if (matches.Count() == 0)
            {
                return null;
            }

            if (matches.Count() > 1)
                throw new Exception("Duplicate user entries For user '" + AAD_idKey + "'.");

            // The match's idO is the object id that is loaded as the user.
            return (User)EObj.GetNewObj(dbTelbevex, matches[0].idO);
        }

        /// <summary>
        /// Only finds user w/ Azure cloud authentication, not AD.
        /// </summary>
        public static User GetSqlUser(this DbConn dbTelbevex, string username)
        {
            if (username == null)
                throw new ArgumentNullException("Username needs to be specified.");

            string q = "select * from vwUsers where ";
            q += "a = " + (int)ObjTypes.User + " and ";
            q += "b = " + (int)User.AuthContexts.Sql + " and ";
            // Filters on the User type, the Sql authentication context and the att_1241_v column
            // holding the name, with quotes doubled.
            q += "att_1241_v = '" + username.Replace("'", "''") + "'";

            DataTable dt = dbTelbevex.ExDt(q);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            if (dt.Rows.Count > 1)
            {
                throw (new Exception("Duplicate user entries For user '" + username + "'."));
            }

            return GetNewObj(dt.Rows[0]);
        }
    }
}
