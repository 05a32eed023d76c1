/*
 * Extension helpers that turn DataRow cells and strings into typed values, with fixed fallbacks
 * for DBNull, and clean up text for file names and SQL literals.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Telbevex.Ext.ADO
{
    public static class Helpers
    {
        /// <summary>
        /// DBNull, null, unrecognised text and any type other than bool, string or a positive int
        /// give false. The texts "1" and "0" are checked before bool.TryParse, which accepts "true"
        /// or "False" in any case.
        /// </summary>
        public static bool GetBoolFromDataRow(this DataRow dr, string colName)
        {
            if (dr[colName] == System.DBNull.Value)
                return false;

            object o = dr[colName];

            if (o == null)
                return false;
            else if (o is bool)
                return (bool)o;
            else if (o is string)
            {
                if ((string)o == "1")
                    return true;

                if ((string)o == "0")
                    return false;

                bool b = false;
                bool.TryParse((string)o, out b);
                return b;
            }
            else if (o is int && ((int)o > 0))
                return true;

            return false;
        }

        public static int GetIntFromDataRow(this DataRow dr, string colName)
        {
            return GetIntFromDataRowObject(dr[colName]);
        }

        /// <summary>
        /// DBNull and null give 0, and unparseable text gives 0 through TryParse. Any other type,
        /// such as a long or decimal, gives -1.
        /// </summary>
        public static int GetIntFromDataRowObject(object v)
        {
            if (v == System.DBNull.Value)
                return 0;

            if (v == null)
                return 0;

            if (v is int)
                return (int)v;

            if (v is string)
            {
                int i = 0;
                int.TryParse((string)v, out i);
                return i;
            }

            return -1;
        }

        public static List<int> GetIntListFromString(string s)
        {
            if (s == null)
                return null;

            // Each comma-separated item goes through int.Parse, so "1,2,3" gives [1,2,3], while an
            // empty string or an empty item throws FormatException.
            return s.Split(',').Select(x => int.Parse(x)).ToList();
        }

        /// <summary>
        /// DBNull becomes an empty string and an int is formatted as text. Any other non-string
        /// type makes the cast throw.
        /// </summary>
        public static string GetStringFromDataRow(this DataRow dr, int index)
        {
            if (dr[index] == System.DBNull.Value)
                return "";
            if (dr[index] is int)
                return ((int)dr[index]).ToString();
            return (string)dr[index];
        }


        public static string GetStringFromDataRow(this DataRow dr, string colName)
        {
            if (dr[colName] == System.DBNull.Value)
                return "";
            if (dr[colName] is int)
                return ((int)dr[colName]).ToString();
            return (string)dr[colName];
        }

        public static DateTime? GetDateFromDataRow(this DataRow dr, string colName)
        {
            if (dr[colName] == System.DBNull.Value)
                return null;

            // A long is read as DateTime ticks with Kind Unspecified, which ToLocalTime treats as
            // UTC. Zero ticks count as no date.
            if (dr[colName] is long)
            {
                long v = (long)dr[colName];

                if (v == 0)
                    return null;

                return new DateTime(v).ToLocalTime();
            }

            return (DateTime?)dr[colName];
        }

        /// <summary>
        /// Only a boxed long is returned, and DBNull or any other type gives null. Unlike its
        /// neighbours, this is not an extension method.
        /// </summary>
        public static long? GetLongFromDataRow(DataRow dr, string colName)
        {
            if (dr[colName] == System.DBNull.Value)
                return null;

            if (dr[colName] is long)
                return (long)dr[colName];

            return null;
        }

        public static string ReturnValidFilename(string origFilename)
        {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            // Drops each character that the platform forbids in file names and trims trailing
            // whitespace, so "a/b.txt " becomes "ab.txt".
            var newName = new String(origFilename.Where(m => !invalidChars.Contains(m)).ToArray());
            return newName.TrimEnd();
        }

        public static double ReturnRandomNumber()
        {
            return 0;
        }

        public static string ReturnSQLString(this string str, bool migrateDoubleDash = true)
        {
            if (str == null || str.Length == 0)
                return "";
            if (migrateDoubleDash)
            {
                // Quotes are doubled before the dash step, so the quotes that step inserts stay
                // single. Each "--" closes the literal, appends Replicate('-',2) and reopens it,
                // so "a--b" placed in quotes reads 'a' + Replicate('-',2) + 'b' and still yields
                // a--b.
                str = str.Replace("'", "''");
                if (str.Contains("--"))
                    str = str.Replace("--", "' + Replicate('-',2) + '");
                return str;
            }
            else
            {
                // Without migration the dashes are simply deleted, so "a--b" becomes "ab".
                str = str.Replace("'", "''");
                str = str.Replace("--", "");
                return str;
            }
        }

    }
}
