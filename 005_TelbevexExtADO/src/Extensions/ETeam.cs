using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static Telbevex.Base.Objects.Team;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ETeam
    {
        /// <summary>
        /// Teams are type 607 objects, and C holds the team id; the returned value is the local
        /// object id, not the team id.
        /// </summary>
        static int CheckIfExistsAndAddIfItDoesnt(DbConn dbAE, int teamTelbevex_id, int teamTelbevex_B, string teamTelbevex_D)
        {
            //see if it exists in the database first
            var thisSql = "select * from tblObj where A = " + 607.ToString() + " and C = " + teamTelbevex_id.ToString();
            DataTable dt = dbAE.ExDt(thisSql);
            /// see if its there. Update the text as good practice
            int retId;
            // An existing row is returned as found; B and D are not updated, despite the note
            // above.
            if (dt.Rows.Count == 0) /// add it
            {
                retId = EObj.AddAndReturnIdAndSystemData_backendOnly(new Team() { B = (TeamTypes)teamTelbevex_B, C = teamTelbevex_id, D = teamTelbevex_D }, dbAE).Item1;
            }
            else
            {
                // With duplicate rows for one team id, the first row returned wins.
                retId = (int)EDataTable.Item(dt.Rows[0], "id");
            }
            return retId;
        }

        /// <summary>
        /// This function is used to get the team object from the teamTelbevex_id. It will check if the team exists in the database and add it if it doesn't.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="teamTelbevex_id"></param>
        /// <param name="teamTelbevex_B"></param>
        /// <param name="teamTelbevex_D"></param>
        /// <returns></returns>
        public static Team GetTeamAEFromTeamTelbevex(DbConn dbAE, int teamTelbevex_id, int teamTelbevex_B, string teamTelbevex_D)
        {
            if (teamTelbevex_id <= 0)
            {
                throw new Exception("Invalid team id.");
            }
            // see if team exists on our dbAE
            int teamExtAd_id = CheckIfExistsAndAddIfItDoesnt(dbAE, teamTelbevex_id, teamTelbevex_B, teamTelbevex_D);

            // Guards against the add step returning a non-positive id before the object is loaded.
            if (teamExtAd_id <= 0)
            {
                throw new Exception("Invalid team id.");
            }
            return (Team)EObj.GetNewObj(dbAE, teamExtAd_id);
        }

        /// <summary>
        /// This function is used to get the team objects from the teams in the database.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="teamTelbevex_id"></param>
        /// <param name="teamTelbevex_B"></param>
        /// <param name="teamTelbevex_D"></param>
        /// <returns></returns>
        public static List<Team> GetTeamAEsFromTeamTelbevex(DbConn dbAE, int teamTelbevex_id, int teamTelbevex_B, string teamTelbevex_D)
        {
            // The team is only created when an id and a non-empty name are given; otherwise this
            // just lists the teams.
            if (teamTelbevex_id > 0 && teamTelbevex_D != null && teamTelbevex_D.Length > 0)
            {
                CheckIfExistsAndAddIfItDoesnt(dbAE, teamTelbevex_id, teamTelbevex_B, teamTelbevex_D);
            }
            // Returns every team object in the database, not just the one passed in.
            var thisSql = "select * from tblObj where a = " + 607 + "";
            DataTable dt = dbAE.ExDt(thisSql);
            if (dt == null)
            {
                return null;
            }
            List<Team> lst = new List<Team>();
            foreach (DataRow dr in dt.Rows)
            {
                lst.Add((Team)EObj.GetNewObjFromDataRow(dbAE, dr));
            }
            return lst;
        }

        /// <summary>
        /// This function is used to get a team object by its activation code. Team objects should be unique as the user creates them.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="activationCode"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public static Team? GetTeamByActivationCode(this DbConn conn, string activationCode)
        {
            // Activation codes must be exactly 8 characters; anything else throws before any query
            // runs.
            if (activationCode == null || activationCode.Length != 8)
            {
                throw new ArgumentException("Invalid Activation Code");
            }
            // The first system attribute of a new Team gives the attribute id and data type that
            // activation codes are stored under.
            var da = new Team().SystemAtts[0];
            var ads = EDat.LoadMatchesForAdtV_backendOnly(new DataRec() { idA = da.id, dt = da.C, v = activationCode }, conn);
            if (ads.Count == 0)
            {
                return null;
            }
            if (ads.Count > 1)
            {
                // More than one match means the code is not unique, so this throws rather than
                // picking one.
                throw new Exception("Duplicate entries for activation code '" + activationCode + "'.");
            }
            return (Team?)EObj.GetNewObj(conn, ads[0].idO);
        }

        /// <summary>
        /// This function is used to get the client asset project objects for a team.
        /// </summary>
        /// <param name="thisTeam"></param>
        /// <param name="dbTelbevex"></param>
        /// <returns></returns>
        public static List<ClientAssetProject>? GetClientAssetProjectsForTeam(this Team thisTeam, DbConn dbTelbevex)
        {
            string thisSql = ClientAssetProject.SQL_ForTeam;
            DataTable dt = dbTelbevex.ExDt(thisSql, new[] { new System.Data.SqlClient.SqlParameter("@team_id", thisTeam.id) });
            // An empty result returns null instead of an empty list, so callers must check for
            // null.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            List<ClientAssetProject> lst = new List<ClientAssetProject>();
            foreach (DataRow dr in dt.Rows)
            {
                ClientAssetProject thisCap = new ClientAssetProject();
                EComposite.LoadTierFromDataRow(thisCap, dbTelbevex, dr);
                lst.Add(thisCap);
            }
            return lst;
        }
    }
}
