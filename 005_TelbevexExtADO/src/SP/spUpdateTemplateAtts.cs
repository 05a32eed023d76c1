/*
 * Updates template attributes for an activity instance through a stored procedure. It can also
 * sync with an external database described by dadParams.
 */
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.SP
{
    public static class spUpdateTemplateAtts
    {
        public static void Go(DbConn dbAE, int template_id, int user_id, int ai_id, bool sync_with_external, GenericParams dadParams)
        {
            int syncInt = 0;
            if (sync_with_external)
            {
                // Sync is turned off when dadParams is missing or when its server or database name
                // is empty, so it is sent as 1 only when all three checks pass.
                if (dadParams == null || dadParams.ServerName.Length == 0 || dadParams.DatabaseName.Length == 0)
                {
                    sync_with_external = false;
                }
            }

            if (sync_with_external) { syncInt = 1; }
            // A null dadParams is replaced by a new GenericParams so that its four fields can be
            // read below.
            if (dadParams == null) { dadParams = new GenericParams(); }
            string spCall = $"exec spUpdateTemplateAtts {template_id}, {dbAE.User.id}, {ai_id}, {syncInt}, " +
                            $"'{Module1.ReturnSQLString(dadParams.ServerName, true)}', " +
                            $"'{Module1.ReturnSQLString(dadParams.DatabaseName, true)}', " +
                            $"'{Module1.ReturnSQLString(dadParams.UserName, true)}', " +
                            $"'{Module1.ReturnSQLString(dadParams.Password, true)}' ";
            dbAE.ExNq(spCall, 30, true);
        }
    }
}
