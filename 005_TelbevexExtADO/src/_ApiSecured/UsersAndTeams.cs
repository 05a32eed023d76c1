/*
 * Loads the User objects for the given ids through spGetObjectsWithSystemData. Each object's
 * system data is filled from the same row that created it, so one query serves all users. It
 * returns null for a null connection or a null or empty id list.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using Microsoft.Azure.NotificationHubs;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Admin;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO._ApiSecured
{
    public static class UsersAndTeams
    {
        public static List<User> GetLoadedUsers(DbConn dbTelbevex, List<int> ids)
        {
            if (dbTelbevex == null || ids == null || ids.Count == 0)
            {
                return null;
            }

            // The ids are sent as one quoted comma list, so 5 and 9 become '5,9'.
            string sql = $"exec spGetObjectsWithSystemData {(int)ObjTypes.User}, '{String.Join(",", ids)}';";
            System.Data.DataTable dt = dbTelbevex.ExDt(sql);

            List<User> users = new List<User>();
            User newUser = null;
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                newUser = (User)EObj.GetNewObjFromDataRow(null, dr);
                // Reads system data from the row just used to create the user, with no second
                // query.
                EObj.PopulateSystemDataRecs_without_idD(newUser, dr);
                users.Add(newUser);
            }
            return users;
        }
    }
}
