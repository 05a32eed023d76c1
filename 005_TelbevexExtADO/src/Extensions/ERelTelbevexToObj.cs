using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ERelTelbevexToObj
    {
        /// <summary>
        /// This method is used to get the distinct category values for a given team.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="rtA"></param>
        /// <param name="idP"></param>
        /// <returns></returns>
        public static List<string> GetDistinctCategoryValues(DbConn dbAE, RelTypes rtA, int idP)
        {
            // Returns one entry per distinct category value tagged against team idP; rtA is not
            // used by the query. An empty table gives an empty list, and a null cell in column 0
            // would fail the string cast.
            List<string> lst = new List<string>();

            int et_Category = (int)ObjTypes.RelParentUserExtended; // tuCategory constant

            // Category objects are rows of type 628 whose b column holds the team id; the value is
            // read from the data record with attribute 1522.
            string thisSql = "select distinct(v) from tblRelTelbevexToObj ro \r\n                inner join tblObj o on ro.Obj_id = o.id \r\n                inner join tblDat d on ro.Obj_id = d.idO \r\n                where o.a = " + et_Category + " and d.idA = " + (int)RelParentUserExtended.SysAttId.CategoryTag + " and o.b = " + idP + "";
            DataTable dt = dbAE.ExDt(thisSql);
            foreach (DataRow dr in dt.Rows)
            {
                string thisv = (string)dr[0];
                lst.Add(thisv);
            }
            return lst;
        }

        public static List<int> GetUserIdsForCategory(DbConn dbAE, int teamTelbevex_id, string categoryTag)
        {
            List<int> lst = new List<int>();
            // A missing tag or a non-positive team id returns an empty list without touching the
            // database.
            if (string.IsNullOrEmpty(categoryTag) || teamTelbevex_id <= 0) return lst;

            int et_Category = (int)ObjTypes.RelParentUserExtended; // tuCategory constant
            // The tag is passed through Module1.ReturnSQLString before being placed inside quotes,
            // and o.c holds the tagged user id.
            string sql = "SELECT DISTINCT o.c \r\n                FROM tblRelTelbevexToObj ro \r\n                INNER JOIN tblObj o ON ro.Obj_id = o.id \r\n                INNER JOIN tblDat d ON ro.Obj_id = d.idO \r\n                WHERE o.a = " + et_Category + " \r\n                  AND o.b = " + teamTelbevex_id + " \r\n                  AND d.idA = " + (int)RelParentUserExtended.SysAttId.CategoryTag + " \r\n                  AND d.v = '" + Module1.ReturnSQLString(categoryTag, true) + "'";
            DataTable dt = dbAE.ExDt(sql);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int userId = Convert.ToInt32(dr[0]);
                    // Ids of zero or below are dropped, so only positive user ids are returned.
                    if (userId > 0) lst.Add(userId);
                }
            }
            return lst;
        }

        /// <summary>
        /// This function is used to get the objects referenced by the telbevex relations cached locally.
        /// Relations that are not cached yet get a new object that is saved and cached.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="B2iidP_B2iidC_TelbevexRelId_s"></param>
        /// <returns></returns>
        public static List<RelParentUserExtended> GetExtendedObjectsForTelbevexRelations(DbConn dbAE, List<Tuple3_IntIntInt> B2iidP_B2iidC_TelbevexRelId_s)
        {
            // Item3 of each tuple is the relation id used as the cache key; Item1 and Item2 become
            // B and C on new objects.
            var TelbevexRelIds = B2iidP_B2iidC_TelbevexRelId_s.Select(x => x.Item3).ToList();
            // Initialize the list of RelParentUser_s
            List<RelParentUserExtended> objs = new List<RelParentUserExtended>();
            // Attempt to find objs references in the local tblRelTelbevexToObj table
            string thisSql = @"
            select o.*, ro.Rel_id [telbevexRel_id] 
            from tblRelTelbevexToObj ro
            inner join vwRelParentUserExtended o on ro.Obj_id = o.id
            where ro.Rel_id in (" + string.Join(",", TelbevexRelIds) + ") ";
            // Records which relation ids were already cached so the loop below only creates
            // objects for the rest.
            var foundTelbevexRelIds = new List<int>();
            DataTable? dt = dbAE.ExDt(thisSql);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var o = ERel_Parent_User.GetExtendedObjFromRow(dr);
                    objs.Add(o);
                    foundTelbevexRelIds.Add(Helpers.GetIntFromDataRow(dr, "telbevexRel_id"));
                }
            }
            // for all telbevex relations NOT found, create a RelParentUserExtended object with just the ids and save them to ado for future reference.
            foreach (var B2iidP_B2iidC_TelbevexRelId in B2iidP_B2iidC_TelbevexRelId_s)
            {
                // List.Contains makes this a linear scan per tuple, so the cost grows as cached
                // count times input count. A relation id repeated in the input is created and
                // inserted once per occurrence if it was not already cached.
                if (!foundTelbevexRelIds.Contains(B2iidP_B2iidC_TelbevexRelId.Item3))
                {
                    var o = new RelParentUserExtended()
                    {
                        B = B2iidP_B2iidC_TelbevexRelId.Item1,
                        C = B2iidP_B2iidC_TelbevexRelId.Item2,
                        E = B2iidP_B2iidC_TelbevexRelId.Item3,
                    };
                    // The object must be saved first because its new id is needed for the cache
                    // row inserted below.
                    var rtn = EObj.AddAndReturnIdAndSystemData_backendOnly(o, dbAE);
                    o.id = rtn.Item1;
                    o.SystemAtts = rtn.Item2;
                    // Linking the relation id to the new object id means the next call finds it in
                    // the select above instead of creating another.
                    thisSql = $"insert into tblRelTelbevexToObj (Rel_id, Obj_id) values ({B2iidP_B2iidC_TelbevexRelId.Item3}, {o.id})";
                    dbAE.ExNq(thisSql);
                    objs.Add(o);
                }
            }
            return objs;
        }
    }
}
