/*
 * Builds the text of a single SQL insert that logs one change to tblChanges. Both enums are
 * written as their integer values, and the server stamps the time with getutcdate().
 */
#nullable disable


namespace Telbevex.Ext.ADO
{
    public class Change
    {
        public enum enChangeType
        {
            Add = 1,
            Edit = 2,
            Delete = 3
        }

        public enum enSourceTables
        {
            Dat = 1,
            Obj = 2,
            Rel = 3,
            DatSignoffs = 4
        }

        public static string GetSql(int SourceId, enSourceTables SourceTable, int UserId, enChangeType ChangeType, string ChangeDescription)
        {
            // ChangeDescription must be non-null, since its Length is read first. A text of 100 or
            // more characters becomes its first 95 plus "...", so 120 characters are stored as 98.
            if (ChangeDescription.Length >= 100)
                ChangeDescription = ChangeDescription.Substring(0, 95) + "...";

            return "insert into tblChanges(SourceId,SourceTable,UserId,ChangeType,ChangeDateTime,ChangeDescription) values (" + SourceId.ToString() + ", " + ((int)SourceTable).ToString() + ", " + UserId.ToString() +
                ", " + ((int)ChangeType).ToString() + ", getutcdate(), '" + Module1.ReturnSQLString(ChangeDescription) + "')";
        }
    }
}
