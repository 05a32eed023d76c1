using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.DADInterop
{
    public static class Folder
    {
        /*
         * If id is a folder, returns the view_id that contains that folder.
         * 
         * If id is not a folder, returns 0
         */
        public static int GetViewId(DbConn conn, int id)
        {
            // Casting the scalar throws when the procedure returns null or a non-int value.
            string sql = "exec spFolderidView " + id.ToString();
            object o = conn.ExSc(sql, 30, true);
            return (int)o;
        }


        /*
         * Given a view_id and a list of subfolders (in a stringified form), create a chain of subfolders if they
         * don't already exist.
         * 
         * Example: CreateFromHierarchyString(conn, 1, "Folder 3,Folder 2")
         */
        public static void CreateFromHierarchyString(DbConn conn, int view_id, string folderHierarchy)
        {
            // The hierarchy text is escaped by ReturnSQLString before being quoted. Folders that
            // already exist are reused rather than duplicated.
            string sql = "exec spViewFolderStructureCreate " + view_id.ToString() + ", '" +Helpers.ReturnSQLString(folderHierarchy, true) + "', 0";
            conn.ExNq(sql, 30, true);
        }

        /*
         * The hierarchy string is basically '[view name],[folder name],[folder name]', where the view name must exactly match
         * an entry in the Views_Names.txt file, and where the various folder names are edited by hand by the user.
         * 
         * Try to find the id of the final folder in the specified view; return 0 if something's wrong anywhere along the line.
         */
        public static int GetHierarchyId(DbConn conn, int view_id, string folderHierarchy)
        {
            // Same escaping as CreateFromHierarchyString. The scalar cast throws if nothing or a
            // non-int is returned.
            string sql = "exec spFolderId '" + Helpers.ReturnSQLString(folderHierarchy, true) + "', " + view_id.ToString();
            object o = conn.ExSc(sql, 30, true);
            return (int)o;
        }
    }
}
