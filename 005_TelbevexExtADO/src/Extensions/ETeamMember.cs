/*
 * Reads team membership from tblRel links of type Team_User, where the team is the parent (idP)
 * and the user is the child (idC). Both methods return an empty list without querying when the
 * connection is null or the id is not positive. They also return an empty list when the query
 * gives back no table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using static Telbevex.Base.Rel.Rel_Parent_User;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ETeamMember
    {
        /// <summary>
        /// Returns a list of team IDs from Telbevex (dbTelbevex) for a given user.
        /// </summary>
        public static List<int> GetTeamIdsForUser(DbConn db, int userId)
        {
            if (db == null || userId <= 0)
                return new List<int>();

            // Query tblRel for relations between users and teams
            string q = $"\r\n                SELECT idP \r\n                FROM tblRel \r\n                WHERE rtA = {(int)RelTypes.Team_User} \r\n                  AND idC = {userId}";
            DataTable dt = db.ExDt(q);

            // The query has no DISTINCT, so a user linked to the same team twice yields that team
            // id twice.
            var teamIds = new List<int>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    teamIds.Add(Convert.ToInt32(row["idP"]));
                }
            }

            return teamIds;
        }

        /// <summary>
        /// Gets approved user IDs for a given team (tblRel-based team-user relationships only)
        /// </summary>
        public static List<int> GetApprovedUserIdsForTeam(DbConn dbTelbevex, int teamTelbevex_id, List<Rel_Parent_User.enRole> roles = null)
        {
            if (dbTelbevex == null || teamTelbevex_id <= 0)
                return new List<int>();

            // tblRel-based team-user relationships only (no att-based teams)
            string q = $"\r\n                SELECT idC \r\n                FROM tblRel \r\n                WHERE rtA = {(int)RelTypes.Team_User} \r\n                  AND idP = {teamTelbevex_id} \r\n                  AND rtB = {(int)Rel_Parent_User.enStatus.Approved}";

            // A null or empty roles list means no role filter. With two roles, for example, " AND
            // rtC IN (x,y)" is added with their enum values, so only approved members holding one
            // of those roles are returned.
            if (roles != null && roles.Count > 0)
            {
                q += " AND rtC IN (" + string.Join(",", roles.Select(r => ((int)r))) + ")";
            }

            DataTable dt = dbTelbevex.ExDt(q);
            var userIds = new List<int>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    userIds.Add(Convert.ToInt32(row["idC"]));
                }
            }

            return userIds;
        }
    }
}
