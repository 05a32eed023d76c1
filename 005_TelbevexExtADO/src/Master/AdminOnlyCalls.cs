/*
 * Administrative operations on the object store behind a DbConn, in three groups: single-field
 * updates on objects, data record updates, and read-only listings of client-asset-project triples
 * and relation tiers. Each ObjUpdate method first loads the object by id with EObj.GetNewObj and
 * throws if nothing comes back. It then lets the object's type (A) decide whether the write is
 * allowed. The listing methods run SQL or a stored procedure and build one ClientAssetProject per
 * returned row, reading the o1, o2 and o3 column groups through EObj.GetNewObjFromDataRow.
 */
using System.Data;
using System.Data.SqlClient;

using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using System.Data.Common;

namespace Telbevex.Ext.ADO.Master
{
    /// <summary>
    /// Calls that can be executed by system administrators only.
    /// </summary>
    public static class AdminOnlyCalls
    {
        /// <summary>
        /// Writes new_value to column B of the object with this id, but only for Project and
        /// DbConnInfo objects. Other types, and ids that load nothing, throw before anything is
        /// written. ConnInfoCalls.Update calls this when a connection's category changes.
        /// </summary>
        public async static Task ObjUpdateB(DbConn dbTelbevex, int id, int new_value)
        {
            var thisobj = EObj.GetNewObj(dbTelbevex, id);
            if (thisobj == null)
            {
                throw new Exception("Object can't be updated as it does not exist.");
            }

            switch (thisobj.A)
            {
                case ObjTypes.Project:
                case ObjTypes.DbConnInfo:
                    {
                        // The database write comes first. Setting thisobj.B afterwards only
                        // changes the local copy loaded above, which is not returned, so callers
                        // see the new value only by reloading.
                        EObj.UpdateX(dbTelbevex, "B", id, new_value);
                        thisobj.B = new_value;
                    }
                    break;
                default:
                    throw new Exception("Invalid object type. Update failed.");
            }
        }

        /// <summary>
        /// Follows the same pattern as ObjUpdateB, but for column C and for Project objects only.
        /// TelbevexMasterCalls.UpdateProjectFlags writes the same column without this type check.
        /// </summary>
        public async static Task ObjUpdateC(DbConn dbTelbevex, int id, int new_value)
        {
            var thisobj = EObj.GetNewObj(dbTelbevex, id);
            if (thisobj == null)
            {
                throw new Exception("Object can't be updated as it does not exist.");
            }

            switch (thisobj.A)
            {
                case ObjTypes.Project:
                    {
                        EObj.UpdateX(dbTelbevex, "C", id, new_value);
                        thisobj.C = new_value;
                    }
                    break;
                default:
                    throw new Exception("Invalid object type. Update failed.");
            }
        }

        /// <summary>
        /// Changes the description (D) of a Client, Asset, Project or Team. Any other type throws
        /// with a rename message, and nothing is written.
        /// </summary>
        public async static Task ObjUpdateD(DbConn dbTelbevex, int id, string new_description)
        {
            var thisobj = EObj.GetNewObj(dbTelbevex, id);
            if (thisobj == null)
            {
                throw new Exception("Object can't be renamed as it does not exist.");
            }

            switch (thisobj.A)
            {
                case ObjTypes.Client:
                case ObjTypes.Asset:
                case ObjTypes.Project:
                case ObjTypes.Team:
                    {
                        EObj.UpdateD(dbTelbevex, id, "", new_description);
                    }
                    break;
                default:
                    throw new Exception("Invalid object type. Rename failed.");
            }
        }

        /// <summary>
        /// Updates the data record whose idD is id to new_value and attributes the change to the
        /// connection's current user, or to user id 0 when no user is attached. Unlike the
        /// ObjUpdate methods, no object or type check is made first.
        /// </summary>
        public async static Task ObjUpdateData(DbConn dbTelbevex, int id, string new_value)
        {
            int user_id = 0;
            if (dbTelbevex.User != null)
            {
                user_id = dbTelbevex.User.id;
            }

            EDat.Update_backendOnly(new DataRec() { idD = id, v = new_value }, dbTelbevex, user_id);
        }

        /// <summary>
        /// NOTE: THIS CALL IS NOW DEPRECATED.
        ///       
        /// NOTE: Replaced with View-based call vwCAPs on 8/3/2021 for usability feedback.
        ///       This lost some of the ability to filter on the proc, however, preserving it as
        ///       procs are run more then the views.
        /// </summary>
        public static List<ClientAssetProject> GetCAPs(DbConn dbTelbevex)
        {
            // Expects at least two result tables from spGetCAPs. Table 0 holds one row per
            // client-asset-project triple. Table 1 holds the connection rows that
            // LoadDbConnInfosFromDataTable attaches to each row's project.
            var sproc = $@"exec spGetCAPs";

            var dsCAPs = dbTelbevex.ExDs(sproc, 30, true);
            var dt = dsCAPs.Tables[0];
            // An empty first table returns null rather than an empty list, so callers must
            // null-check. GetCAPsForTree returns an empty list in the same case.
            if (dt.Rows.Count == 0)
            {
                return null;
            }

            var result = new List<ClientAssetProject>();
            ClientAssetProject cap;
            foreach (DataRow dr in dt.Rows)
            {
                cap = new ClientAssetProject();
                cap.o1 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o1));
                cap.o2 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o2));
                cap.o3 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o3));
                EClientAssetProjectTeamUser.LoadDbConnInfosFromDataTable(cap.project, dsCAPs.Tables[1], true); // db connections were loaded on proc, this is for existing calls
                EProj.LoadProject_and_AE_and_DAD_Conns(cap.project, null, false); // use already loaded info from above

                result.Add(cap);
            }
            return result;
        }

        public static List<ClientAssetProject> GetCAPsForTree(DbConn dbTelbevex)
        {
            // Walks from the root relation to clients, then through left joins to assets and
            // projects, so a client with no assets, or an asset with no projects, still yields one
            // row with the o2 or o3 columns null. For example, a client with two assets, one
            // holding three projects, gives four rows: three with projects and one with o3 null.
            // The aliases such as o1id and o2d use the o1, o2 and o3 prefixes that are passed
            // below as nameof(cap.o1) and so on.
            var sql = @"
select
    o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e],
    o2.id [o2id], o2.a [o2a], o2.b [o2b], o2.c [o2c], o2.d [o2d], o2.e [o2e],
    o3.id [o3id], o3.a [o3a], o3.b [o3b], o3.c [o3c], o3.d [o3d], o3.e [o3e]
from tblRel r0
    inner join tblObj o1 on o1.id = r0.idC                                  -- Client
    left  join tblRel r1 on r1.idP = o1.id and r1.rtA = 41                  -- Client_Asset
    left  join tblObj o2 on o2.id = r1.idC                                  -- Asset
    left  join tblRel r2 on r2.idP = o2.id and r2.rtA = 6                   -- Asset_Project
    left  join tblObj o3 on o3.id = r2.idC                                  -- Project
where r0.rtA = 15                                                           -- Root_Client
order by o1.d, o2.d, o3.d";

            var dt = dbTelbevex.ExDt(sql, 30);
            // A null table or no rows gives an empty list, never null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return new List<ClientAssetProject>();
            }

            var list = new List<ClientAssetProject>();
            foreach (DataRow dr in dt.Rows)
            {
                var cap = new ClientAssetProject();
                cap.o1 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o1));
                cap.o2 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o2));
                cap.o3 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o3));
                list.Add(cap);
            }

            return list;
        }

        /// <summary>
        /// Returns existing client-asset-project triples, based on logged projects in the specified billing period.
        /// </summary>
        public static List<ClientAssetProject> GetBillingCAPs(DbConn dbTelbevex, string startDate, string endDate)
        {
            // Picks the distinct vwCAPs triples whose project (o3id) has access-log entries with
            // startDate <= dateaccessed < endDate, leaving out the user ids listed in the query.
            // Because the range is half-open, passing the first day of the next month as endDate
            // covers a whole month without counting that day. Both dates go through
            // Helpers.ReturnSQLString before being quoted into the SQL.
            var sproc = $@"select distinct vwCAPs.*
from vwAccessLog 
	inner join vwCAPs on vwCAPs.o3id = vwAccessLog.proj_id
where dateaccessed >= '{Helpers.ReturnSQLString(startDate, true)}' 
    and dateAccessed < '{Helpers.ReturnSQLString(endDate, true)}'
    and [user_id] not in (12934, 12196, 10020, 10339, 10153) -- admin users";

            var dt = dbTelbevex.ExDs(sproc, 30, true).Tables[0];
            if (dt.Rows.Count == 0)
            {
                // No logged projects in the period returns null, not an empty list.
                return null;
            }

            var result = new List<ClientAssetProject>();
            ClientAssetProject cap;
            foreach (DataRow dr in dt.Rows)
            {
                cap = new ClientAssetProject();
                cap.o1 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o1));
                cap.o2 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o2));
                cap.o3 = EObj.GetNewObjFromDataRow(dr, nameof(cap.o3));

                result.Add(cap);
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct users, with their e-mail where known, who accessed the specified project in the billing period.
        /// </summary>
        public static List<string> GetBillingForCAP(DbConn dbTelbevex, string startDate, string endDate, int proj_id)
        {
            // Uses the same half-open date range and the same user exclusions as GetBillingCAPs,
            // restricted to one project. The case expression turns a user named U whose joined
            // tblDat value is E into "U (E)". When that value is missing or empty, only "U" is
            // returned. DISTINCT applies to this combined string.
            var sproc = $@"select distinct
    case when user_email.v is not null and user_email.v != ''
        then acc.[User] + ' (' + user_email.v + ')'
        else acc.[User]
    end as [User]
from vwAccessLog acc
left join tblDat user_email on acc.user_id = user_email.idO and user_email.idA = 1245
where acc.[proj_id] = {proj_id}
    and acc.dateaccessed >= '{Helpers.ReturnSQLString(startDate, true)}' 
    and acc.dateAccessed < '{Helpers.ReturnSQLString(endDate, true)}'
    and acc.[user_id] not in (12934, 12196, 10020, 10339, 10153) -- admin users
order by [User]";

            // An empty result gives an empty list here. The SQL has already sorted the rows by the
            // display string.
            var dt = dbTelbevex.ExDt(sproc, 30);
            var result = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                result.Add(dr[0].ToString());
            }

            return result;
        }

        /// <summary>
        /// Parses five comma-separated id strings into integer lists and hands them, with the
        /// source relation fields and desc_query, to ERel.GetTier1_forApi. A null or empty string
        /// leaves its list empty, which is passed on as is. Note that the call passes source_rtA
        /// and source_rtB before source_idP and source_idC, which is a different order from this
        /// method's own parameters.
        /// </summary>
        public async static Task<List<Tier1>> GetTier1(DbConn dbTelbevex, int source_idP, int source_idC, int source_rtA, int source_rtB,
            string objtypeIds, string idP_possible_matches_string, string idC_possible_matches_string, string rtAs,
            string exclude_ids_string, string desc_query)
        {
            List<int> objtype_matches = new List<int>();
            List<int> parent_matches = new List<int>();
            List<int> child_matches = new List<int>();
            List<int> rt_matches = new List<int>();
            List<int> exclude_matches = new List<int>();

            // StringSplitOptions.None keeps empty pieces, so "1,,2" fails on the empty piece. That
            // failure, and a non-number such as "1,x" or a value beyond int range, is rethrown as
            // ArgumentException with the original message and the original exception as inner
            // exception.
            try
            {
                if (objtypeIds != null && objtypeIds.Length > 0)
                {
                    objtype_matches = new List<int>(Array.ConvertAll(objtypeIds.Split(',', StringSplitOptions.None), int.Parse));
                }
                if (idP_possible_matches_string != null && idP_possible_matches_string.Length > 0)
                {
                    parent_matches = new List<int>(Array.ConvertAll(idP_possible_matches_string.Split(',', StringSplitOptions.None), int.Parse));
                }
                if (idC_possible_matches_string != null && idC_possible_matches_string.Length > 0)
                {
                    child_matches = new List<int>(Array.ConvertAll(idC_possible_matches_string.Split(',', StringSplitOptions.None), int.Parse));
                }
                if (rtAs != null && rtAs.Length > 0)
                {
                    rt_matches = new List<int>(Array.ConvertAll(rtAs.Split(',', StringSplitOptions.None), int.Parse));
                }
                if (exclude_ids_string != null && exclude_ids_string.Length > 0)
                {
                    exclude_matches = new List<int>(Array.ConvertAll(exclude_ids_string.Split(',', StringSplitOptions.None), int.Parse));
                }

            }
            catch (Exception exp)
            {
                throw new ArgumentException(exp.Message, exp);
            }

            return ERel.GetTier1_forApi(
                dbTelbevex, source_rtA, source_rtB, source_idP, source_idC, objtype_matches,
                parent_matches, child_matches, rt_matches, exclude_matches, desc_query
                );
        }

        // HELPER
        static class ch
        {
            public static Converter<string, int> rr = null;
        }

    }
}
