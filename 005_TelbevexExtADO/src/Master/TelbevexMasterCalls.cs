/*
 * Master-database operations used once a caller is connected: loading the root, assembling a
 * user's client-asset-project-team context, name lookups, and narrow relation, flag and data
 * record updates. GetLoadedCAPTU is the main path. A stored procedure returns the tier row and the
 * project's connection rows, the project and team then load their system data records, and the
 * project's AllowADO flag decides whether connections are opened. Writes that attribute a user
 * read dbTelbevex.User.
 */
using System.Data;

using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Ext.ADO.Master
{
    public static class TelbevexMasterCalls
    {

        public async static Task<Root> CloudConnectivityTestAndLoadRoot(DbConn dbTelbevex)
        {
            // Replaces any User already on the connection with a new, empty one. Later writes that
            // read dbTelbevex.User.id therefore use that fresh object's id.
            dbTelbevex.Root = ERoot.GetRoot(dbTelbevex);
            dbTelbevex.User = new User();

            return dbTelbevex.Root;
        }

        /// <summary>
        /// Get client-asset-project-team for given user_id. passed project and team are used in loading the object, if applicable, and auto loaded when available in database.
        /// </summary>
        public async static Task<ClientAssetProjectTeamUser> GetLoadedCAPTU(DbConn dbTelbevex, int user_id, int proj_id, int teamTelbevex_id, bool allowLogFile, bool loadDbConnInfoIfAvailable)
        {
            // Table 0 must hold the tier row, and only its first row is used. Table 1 holds the
            // project's database connection rows.
            var sproc = $@"exec spGetCAPTU {user_id}, {proj_id}, {teamTelbevex_id}";

            var dsCaptu = dbTelbevex.ExDs(sproc, 30, true);
            if (dsCaptu.Tables.Count == 0 || dsCaptu.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            var captu = new ClientAssetProjectTeamUser();
            captu.LoadTierFromDataRow(dbTelbevex, dsCaptu.Tables[0].Rows[0]);

            // The team is optional, but the code below assumes LoadTierFromDataRow always sets a
            // project.
            if (captu.team != null)
            {
                captu.team.LoadAndPopulateSystemDataRecs_backendOnly(dbTelbevex);
            }

            captu.project.LoadAndPopulateSystemDataRecs_backendOnly(dbTelbevex);

            // Project.C holds the flag bits. If loadDbConnInfoIfAvailable is true but AllowADO is
            // clear, loadDbConns stays false: that false is passed to
            // LoadDbConnInfosFromDataTable, and the connection step below is skipped.
            var specialFlags = (Project.SpecialProjectFlags)captu.project.C;
            var loadDbConns = false;
            if (loadDbConnInfoIfAvailable == true) // requested...
            {
                loadDbConns = specialFlags.HasFlag(Project.SpecialProjectFlags.AllowADO); // flagged as dbconns exist
            }

            EClientAssetProjectTeamUser.LoadDbConnInfosFromDataTable(captu.project, dsCaptu.Tables[1], loadDbConns);
            // This check runs whatever loadDbConns is. Both the exchange and world connection
            // infos must be present afterwards, or loading fails.
            if (captu.project.dbInfoActivityExchange == null || captu.project.dbInfoWorld == null)
            {
                throw new Exception("Unable to load scope container. Database connections have not been defined by the System Administrators.");
            }

            if (loadDbConns == true)
            {
                // will throw if databases can't be connected to.
                captu.project.LoadProject_and_AE_and_DAD_Conns(dbTelbevex, allowLogFile);
            }

            return captu;
        }

        public async static Task<List<Tuple2_IntString>> GetUserAndTeamNames(DbConn dbTelbevex, List<int> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return null;
            }

            // Ids are joined into the IN list, and results are limited to User and Team objects.
            // Unknown ids or ids of other types produce no row, so the result can be shorter than
            // ids. A null or empty ids list returns null without a query.
            var sql = @"select id, d from tblObj where id in (" + string.Join(",", ids) + @") and a in ("
                + Convert.ToInt32(ObjTypes.User).ToString() + @", "
                + Convert.ToInt32(ObjTypes.Team).ToString() + @")";
            var dt = dbTelbevex.ExDt(sql, 30);
            var result = new List<Tuple2_IntString>();
            foreach (DataRow dr in dt.Rows)
            {
                result.Add(new Tuple2_IntString((int)dr[0], (string)dr[1]));
            }

            return result;
        }

        /// <summary>
        /// Accepts rels only. No relevant application datarecs are expected.
        /// </summary>
        public async static Task AddRel(DbConn dbTelbevex, Rel rel, int user_id)
        {
            ERel.Add_backendOnly(rel, dbTelbevex, user_id);
        }

        public async static Task UpdateRel_BCSeq(DbConn dbTelbevex, Rel rel)
        {
            ERel.UpdateRel_BCSeq_backendOnly(rel, dbTelbevex);
        }

        /// <summary>
        /// Updates a data record only when the object is a Project or Team and the record's
        /// attribute id matches one of the object's SystemAtts whose description contains "Custom
        /// Activity Status". SystemAtts must already be loaded on proj_or_team.
        /// </summary>
        public async static Task UpdateProjectOrTeamCustomStateDescriptions(DbConn dbTelbevex, Obj proj_or_team, DataRec dr, string newValue)
        {
            if (proj_or_team == null || dr == null)
            {
                throw new ArgumentNullException();
            }

            switch (proj_or_team.A)
            {
                case ObjTypes.Project:
                case ObjTypes.Team:
                    break;
                default:
                    throw new ArgumentException($"Invalid object.");
            }

            var found = false;
            foreach (var att in proj_or_team.SystemAtts)
            {
                if (dr.idA == att.id && att.D.Contains(@"Custom Activity Status")) // hack for speed
                {
                    found = true;
                    break;
                }
            }

            // No matching attribute throws before anything is written.
            if (false == found)
            {
                throw new ArgumentException($"Invalid attribute.");
            }

            // This reads dbTelbevex.User.id, so a user must be attached to the connection.
            EDat.Update_backendOnly(dr, dbTelbevex, newValue, dbTelbevex.User.id);
        }

        public async static Task UpdateProjectFlags(DbConn dbTelbevex, Project proj, Project.SpecialProjectFlags newValue)
        {
            // Writes the whole flag set to column C, replacing every bit, and mirrors it on proj.
            // To add a single flag, combine it with the current value first, for example
            // (Project.SpecialProjectFlags)proj.C | Project.SpecialProjectFlags.AllowADO.
            EObj.UpdateX(dbTelbevex, "C", proj.id, (int)newValue);
            proj.C = (int)newValue;
        }
    }
}
