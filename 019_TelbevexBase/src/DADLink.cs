using System;
using Telbevex.Base.Objects;


namespace Telbevex.Base
{
	public static class DADLink
	{
		/// <summary>
		/// No validation: the prefix and ids are joined as given, so a trailing '/' on the prefix
		/// gives a double slash.
		/// </summary>
		public static string GetDADLink(string DataSourceUrlPrefix, int xo_id, int xo_e)
		{
			return DataSourceUrlPrefix + "/" + xo_id.ToString() + "/" + xo_e.ToString();
		}

		/// <summary>
		/// Returns null when xo_id is 0 or less, or when the category is neither DAD_v13 nor
		/// DAD_v14. Callers must check for null.
		/// </summary>
		public static string GetDADLink(string serverName, string databaseName, DbConnInfo.Category cat, int xo_id, int xo_e)
		{
			string url = null;
			if (xo_id > 0)
			{
				url = null; // new Uri() fails silently - keep using strings
				if (cat == DbConnInfo.Category.DAD_v13)
				{
					url = "dadv13://";
				}
				else if (cat == DbConnInfo.Category.DAD_v14)
				{
					url = "dadv14://";
				}

				if (url != null)
				{
					url += serverName;
					url = url + "/" + databaseName;
					url = url + "/" + xo_id.ToString();
					url = url + "/" + xo_e.ToString();
				}
			}

			return url;
		}
	}
}
