/*
 * Runs the ruleset procedure with the ruleset id and four connection settings from dadParams, each
 * passed through ReturnSQLString and quoted. A null dadParams throws when its fields are read.
 */
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
	public static class spRunRuleset
	{
		public static void Go(DbConn dbAE, int ruleset_id, GenericParams dadParams)
		{
			string spCall = $"exec spRunRuleset2 {ruleset_id}, " +
							$"'{Module1.ReturnSQLString(dadParams.ServerName, true)}', " +
							$"'{Module1.ReturnSQLString(dadParams.DatabaseName, true)}', " +
							$"'{Module1.ReturnSQLString(dadParams.UserName, true)}', " +
							$"'{Module1.ReturnSQLString(dadParams.Password, true)}' ";

			dbAE.ExNq(spCall, 600, true);
		}
	}
}
