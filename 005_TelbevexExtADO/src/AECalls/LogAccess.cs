/*
 * Records audit entries of user access. Each method builds one SQL command and runs it through the
 * given connection's ExNq, reading nothing back. The two AE methods call the stored procedures
 * spLogAccess2 and spLogAccess3, while the Telbevex method inserts directly into tblAccessLog.
 * Every string argument goes through ReturnSQLString before it is placed inside single quotes.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.AECalls
{
    public static class LogAccess
    {
        /// <summary>
        /// For use with the AE DB. This helps audit which later is displayed in report/reports/Viewer.aspx
        /// </summary>
        public static void LogAEAccess2(DbConn dbAE, string team_d, string team_abbrev, string user_d, int project_id, int team_id, int userTelbevex_id, string deviceDetails, string versionInfo, string errorMessage)
        {
            // Arguments are positional, so their order must match spLogAccess2's parameter list;
            // the three ids go in as unquoted integers.
            var sql = $@"exec spLogAccess2 '{Telbevex.Base.Helpers.ReturnSQLString(team_d, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(team_abbrev, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(user_d, true)}', {project_id}, {team_id}, {userTelbevex_id}, '{Telbevex.Base.Helpers.ReturnSQLString(deviceDetails, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(versionInfo, true)}', '' ";
            dbAE.ExNq(sql);

        }


        public static void LogAEAccess3(DbConn dbAE, int project_id, int team_id, int userTelbevex_id, string user_d, string deviceDetails, string versionInfo, string errorMessage)
        {
            // Unlike spLogAccess2, no team name or abbreviation is sent, and errorMessage is the
            // last argument.
            var sql = $@"exec spLogAccess3 '{Telbevex.Base.Helpers.ReturnSQLString(user_d, true)}', {project_id}, {team_id}, {userTelbevex_id}, '{Telbevex.Base.Helpers.ReturnSQLString(deviceDetails, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(versionInfo, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(errorMessage, true)}' ";
            dbAE.ExNq(sql);
        }

        /// <summary>
        /// For use with the Telbevex DB. This helps audit which later is displayed in ARV
        /// </summary>
        public async static Task LogTelbevexAccess(DbConn dbTelbevex, int user_id, int project_id, int teamTelbevex_id, string deviceDetails, string versionInfo, string errorMessage)
        {
            // versionInfo fills appinfo and deviceDetails fills deviceinfo, the reverse of their
            // parameter order; dateAccessed comes from the database server's UTC clock, not the
            // caller's.
            var sql = $@"insert into tblAccessLog (proj_id, team_id, user_id, appinfo, deviceinfo, dateAccessed, errorMessage)  values ( 
            {project_id}, {teamTelbevex_id}, {user_id}, '{Telbevex.Base.Helpers.ReturnSQLString(versionInfo, true)}', '{Telbevex.Base.Helpers.ReturnSQLString(deviceDetails, true)}', getutcdate(), '{Telbevex.Base.Helpers.ReturnSQLString(errorMessage, true)}' )";
            dbTelbevex.ExNq(sql);
        }
    }
}
