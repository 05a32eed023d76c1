/*
 * Holds static settings: a local working folder under the user's Documents, created on demand, and
 * pairs of server strings. It also provides the same quote escaping as Helpers.ReturnSQLString in
 * a non-extension form, which Change.GetSql calls.
 */
#nullable disable

using System;
using System.IO;

namespace Telbevex.Ext.ADO
{
    public static class Module1
    {
        /// <summary>
        /// Stays null until AppRootDirectory_set is called; otherwise MyDocumentsRoot fills it on
        /// first use.
        /// </summary>
        private static string AppRootDirectory;

        public static string AE_Server_001_d = "AE.Server.001";
        public static string AE_Server_001_v = "203.0.113.47,7809";

        public static string AE_Server_002_d = "AE.Server.002";
        public static string AE_Server_002_v = "203.0.113.47,7811";

        public static void AppRootDirectory_set(string s)
        {
            AppRootDirectory = s;
        }

        public static string MyDocumentsRoot()
        {
            // A null or empty root, including one set to "", falls back to Documents\AE. The
            // folder is created on any call where it is missing.
            if (AppRootDirectory == null || AppRootDirectory.Length == 0)
                AppRootDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\AE";

            DirectoryInfo di = new DirectoryInfo(AppRootDirectory);
            if (!di.Exists)
                di.Create();

            return AppRootDirectory;
        }

        public static string MyDocumentsTemp()
        {
            // Builds on MyDocumentsRoot, so both folders exist once this returns.
            string dir = MyDocumentsRoot() + "\\Temp";
            DirectoryInfo di = new DirectoryInfo(dir);
            if (!di.Exists)
                di.Create();

            return dir;
        }

        public static string ReturnSQLString(string str, bool migrateDoubleDash = true)
        {
            if (str == null || str.Length == 0)
                return "";

            if (migrateDoubleDash)
            {
                str = str.Replace("'", "''");
                if (str.Contains("--"))
                    str = str.Replace("--", "' + Replicate('-',2) + '");

                return str;
            }
            else
            {
                str = str.Replace("'", "''");
                str = str.Replace("--", "");
                return str;
            }
        }
    }
}
