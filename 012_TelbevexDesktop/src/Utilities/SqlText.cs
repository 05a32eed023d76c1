using Telbevex.Base;

namespace Telbevex.Desktop.Utilities {
  public static class SqlText {
    /// <summary>
    /// Forwards to Telbevex.Base.SqlText with the same arguments.
    /// </summary>
    public static string    ReturnSQLString(string str, bool migrateDoubleDash=true) { return Telbevex.Base.SqlText.ReturnSQLString(str, migrateDoubleDash); }
  }

}
