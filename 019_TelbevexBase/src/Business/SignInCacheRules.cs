using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telbevex.Base.Business;

/// <summary>
/// Rules behind clearing the saved sign-in. They are kept off the UI so they can be tested
/// without a window, a file or a person.
/// </summary>
public static class SignInCacheRules
{
    /// <summary>
    /// The file the desktop application saves its sign-in token to. Signing out removes
    /// <b>only</b> this application's own files.
    /// </summary>
    public const string DesktopCacheFileName = "msalcache2.bin3";

    /// <summary>
    /// The admin application's own sign-in file; it shares the extension, so a clear from either
    /// application keeps to files ending in that extension.
    /// </summary>
    public const string AdminCacheFileName = "admincache.bin3";

    /// <summary>The only extension this application's sign-in files carry.</summary>
    public const string CacheFileExtension = ".bin3";

    /// <summary>The file the running application uses, and only that one.</summary>
    public static string CacheFileName(bool isAdminApp) => isAdminApp ? AdminCacheFileName : DesktopCacheFileName;

    /// <summary>Full path to the file in the given folder; a bare name when the folder is unknown.</summary>
    public static string CacheFilePath(string? cacheDir, string fileName) =>
        string.IsNullOrWhiteSpace(cacheDir) ? fileName : Path.Combine(cacheDir!, fileName);

    /// <summary>
    /// True for a file we can tell is ours from its name. Everything else in the folder, the other
    /// applications' sign-ins, is left strictly alone.
    /// </summary>
    public static bool IsCacheFile(string? path) =>
        !string.IsNullOrWhiteSpace(path) &&
        path!.EndsWith(CacheFileExtension, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The files a clear may remove out of everything found in the folder. Keeps to our own files.
    /// </summary>
    public static List<string> FilesToClear(IEnumerable<string>? filesInCacheDir) =>
        filesInCacheDir?.Where(IsCacheFile).ToList() ?? new List<string>();

    /// <summary>
    /// Whether a file that could not be read should be deleted. A file that is locked
    /// (<see cref="IOException"/>) or one that is not yours (<see cref="UnauthorizedAccessException"/>)
    /// is left alone and only reported. No exception means nothing is deleted.
    /// </summary>
    public static bool ShouldDeleteUnreadable(Exception? ex) =>
        ex switch
        {
            null => false,
            IOException => false,
            UnauthorizedAccessException => false,
            _ => true
        };

    /// <summary>
    /// The words shown when Clear has run. The message names any file that could not be removed
    /// and says that another window is still holding it open.
    /// </summary>
    public static string ClearedMessage(int deleted, IReadOnlyList<string>? failed)
    {
        // A locked file wins over the count: even if others were removed, the message reports
        // failure so the user closes the other window first.
        if (failed is { Count: > 0 })
            return
                $"The saved sign-in could not be cleared.\n\n" +
                $"{string.Join(", ", failed)} is in use. Close any other " +
                $"ActivityExchange window and try again.";

        // Zero deleted with nothing failed means the folder held none of our files, so the wording
        // says there was nothing to clear.
        return deleted == 0
            ? "There was no saved sign-in to clear.\n\nClick Sign In/Up and sign in with your email address and password."
            : "The saved sign-in has been cleared.\n\nClick Sign In/Up and sign in again with your email address and password.";
    }
}
