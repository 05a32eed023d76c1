/*
 * Resolves the app's root folder, either a path given to the setter or an AE folder under My
 * Documents, plus a Temp folder beneath it, creating each directory on demand before returning its
 * path.
 */
using System;
using System.IO;

namespace Telbevex.Base
{
	public static class AppPaths
	{
		static string _appRootDirectory;

		/// <summary>
		/// A null or empty value makes MyDocumentsRoot fall back to the My Documents default on its
		/// next call.
		/// </summary>
		static public void AppRootDirectory_set(string s) => _appRootDirectory = s;

		static public string MyDocumentsRoot()
		{
			if (string.IsNullOrEmpty(_appRootDirectory))
			{
				_appRootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AE");
			}

			DirectoryInfo di = new DirectoryInfo(_appRootDirectory);
			if (!di.Exists) { di.Create(); }

			return _appRootDirectory;
		}

		static public string MyDocumentsTemp()
		{
			var sRet = Path.Combine(AppPaths.MyDocumentsRoot(), "Temp");

			DirectoryInfo di = new DirectoryInfo(sRet);
			if (!di.Exists) { di.Create(); }

			return sRet;
		}
	}
}
