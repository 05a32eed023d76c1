/*
 * Escapes text for a single-quoted SQL literal as Helpers.ReturnSQLString does: quotes are
 * doubled, and "--" is either rewritten as a Replicate call or removed.
 */
namespace Telbevex.Base;

public static class SqlText
{
    public static string ReturnSQLString(string? str, bool migrateDoubleDash = true)
    {
        if (str is not { Length: > 0 })
            return "";

        if (migrateDoubleDash)
        {
            str = str.Replace("'", "''");

            if (str.Contains("--"))
                str = str.Replace("--", @"' + Replicate('-',2) + '");
        }
        else
        {
            str = str.Replace("'", "''");
            str = str.Replace("--", "");
        }

        return str;
    }
}
