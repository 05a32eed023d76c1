/*
 * Loads the client, asset, project, team and user composite for one user and trims project system
 * data. GetCaptuAsync reads one row of the approved-teams query narrowed to a project, team and
 * user, then passes its project through AppendAlternateAPIDetails, which keeps only system slots 2
 * to 4. GetCapFromProj walks relations upward from a project to its asset and client, and
 * LoadDbConnInfosFromDataTable attaches a project's connection infos by category.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EClientAssetProjectTeamUser
    {
        /// <summary>
        /// Only projects whose C equals the None flag are changed; null and flagged projects pass
        /// through untouched.
        /// </summary>
        public static void AppendAlternateAPIDetails(DbConn dbTelbevex, Telbevex.Base.Objects.Project proj)
        {
            if (proj != null && proj.C == (int)Telbevex.Base.Objects.Project.SpecialProjectFlags.None)
            {
                // A null record in slot 2 is taken to mean the system records are not loaded yet.
                if (proj.SystemAtts[2].DataRec == null)
                    EObj.LoadAndPopulateSystemDataRecs_backendOnly(proj, dbTelbevex);
                int count = 0;
                foreach (var att in proj.SystemAtts)
                {
                    // Keeps slots 2, 3 and 4 and nulls every other record; with six slots, 0, 1
                    // and 5 are cleared.
                    if (count > 1 && count <= 4)
                    {
                        // do nothing
                    }
                    else
                        att.DataRec = null;
                    count++;
                }
            }
        }
           

        public static Telbevex.Base.CompositeObjects.ClientAssetProject? GetCapFromProj(DbConn dbTelbevex, Telbevex.Base.Objects.Project proj)
        {
            // Each hop asks for the parent of a relation whose child id is set: first the
            // project's asset, then the asset's client.
            if (dbTelbevex == null || proj == null) return null;

            var rap1 = new Telbevex.Base.Rel.Rel_Asset_Project() { idC = proj.id };
            var rapResults1 = ERel.GetParent_backendOnly(rap1, dbTelbevex);
            var imdAsset = (Telbevex.Base.Objects.Asset)rapResults1.o1;

            var rap2 = new Telbevex.Base.Rel.Rel_Client_Asset() { idC = imdAsset.id };
            var rapResults2 = ERel.GetParent_backendOnly(rap2, dbTelbevex);
            var imdClient = (Telbevex.Base.Objects.Client)rapResults2.o1;

            var ret = new Telbevex.Base.CompositeObjects.ClientAssetProject()
            {
                o1 = imdClient,
                o2 = imdAsset,
                o3 = proj
            };
            return ret;
        }


        public static async Task<ClientAssetProjectTeamUser?> GetCaptuAsync(DbConn dbTelbevex, int proj_id, int teamTelbevex_id, int user_id)
        {
            if (dbTelbevex == null || (proj_id == 0 || teamTelbevex_id == 0 || user_id == 0))
                return null;

            string sql = ClientAssetProjectTeamUser.Sql_ApprovedTeamsForUser(user_id, true);
            // The extra terms are joined with "and" onto the base query, so its text must end
            // where further conditions can follow; only the first row is used.
            sql = sql + $" and o3.id = {proj_id} and o4.id = {teamTelbevex_id} and o5.id = {user_id}";

            var result = dbTelbevex.ExDt(sql);

            if (result.Rows.Count == 0)
                return null;

            var row1 = result.Rows[0];

            string message = "Loading captu object.";
            var ret = new ClientAssetProjectTeamUser();
            // Each step rethrows a failure wrapped with a message naming that step.
            try
            {
                ret.LoadTierFromDataRow(null, row1);
            }
            catch (Exception exc1)
            {
                throw new Exception(message, exc1);
            }
            message = "Loading project API details.";
            try
            {
                AppendAlternateAPIDetails(dbTelbevex, ret.project);
            }
            catch (Exception exc1)
            {
                throw new Exception(message, exc1);
            }
            return ret;
        }

        /// <summary>
        /// Only rows whose o3id equals the project id are used; a later row of the same category
        /// replaces an earlier one, and categories not listed are skipped.
        /// </summary>
        public static void LoadDbConnInfosFromDataTable(Telbevex.Base.Objects.Project proj,DataTable dt, bool includeSysAtts)
        {
            foreach (DataRow row in dt.Rows)
            {
                var row_o3id = (int)row["o3id"];
                if (row_o3id == proj.id)
                {
                    var newConn = (Telbevex.Base.Objects.DbConnInfo)EObj.GetNewObjFromDataRow(null, row);
                    if (includeSysAtts)
                        EObj.PopulateSystemDataRecs_without_idD(newConn, row);
                    if (newConn.B == Telbevex.Base.Objects.DbConnInfo.Category.ActivityExchange)
                    {
                        proj.dbInfoActivityExchange = newConn;
                    }
                    else if(newConn.B == Telbevex.Base.Objects.DbConnInfo.Category.DAD_v13||
                        newConn.B == Telbevex.Base.Objects.DbConnInfo.Category.DAD_v14||
                        newConn.B == Telbevex.Base.Objects.DbConnInfo.Category.Kedge)
                    {
                        proj.dbInfoWorld = newConn;
                    }
                }
            }
        }
    }
}
