using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

/// <summary>
/// Manages token cache persistence using MSAL serialization.
/// </summary>
static class TokenCacheHelper
{
    /// <summary>
    /// The file sits next to the executing assembly until Auth replaces this path for admin
    /// contexts, which it does before enabling serialization so the first cache access already uses
    /// the replacement path.
    /// </summary>
    public static string CacheFilePath = $"{Assembly.GetExecutingAssembly().Location}.msalcache.bin3";
    private static readonly object FileLock = new object();

    /// <summary>
    /// Enable token cache persistence for the given token cache interface.
    /// </summary>
    public static void EnableSerialization(ITokenCache tokenCache)
    {
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }

    /// <summary>
    /// Why the cache file could not be loaded on the most recent access
    /// (for example it was encrypted for another user), or null if it loaded
    /// fine or did not exist.
    /// </summary>
    public static string LastLoadProblem { get; private set; }

    private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        // Reads and writes share one lock so a load never sees a half-written file, and a delete
        // cannot run in the middle of either.
        lock (FileLock)
        {
            byte[] data = null;

            try
            {
                if (File.Exists(CacheFilePath))
                {
                    // Unprotect decrypts using the current user's credentials.
                    // If the file was encrypted by someone else (or this is a
                    // different machine/profile), this throws.
                    data = ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser);
                }
                // With no file, data stays null, so the cache is loaded empty rather than left
                // holding whatever it had before.
                args.TokenCache.DeserializeMsalV3(data, shouldClearExistingCache: true);
                LastLoadProblem = null;
            }
            catch (Exception ex)
            {
                // This is recorded even when the file is kept, so callers can report why silent
                // sign-in found no account.
                LastLoadProblem = ex.GetType().Name + ": " + ex.Message;

                // A file that cannot be decrypted for this user is useless.
                // Remove it and carry on with an empty cache instead of
                // crashing sign-in on every launch.
                if (Telbevex.Base.Business.SignInCacheRules.ShouldDeleteUnreadable(ex))
                {
                    TryDelete(CacheFilePath);
                    // Clearing the in-memory cache as well keeps accounts from the unreadable file
                    // from surviving after the file is gone.
                    args.TokenCache.DeserializeMsalV3(null, shouldClearExistingCache: true);
                }
            }
        }
    }

    private static void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // MSAL calls this after every access, including reads, so writing only on change avoids
        // rewriting and re-encrypting the file each time.
        if (args.HasStateChanged)
        {
            lock (FileLock)
            {
                // Encryption is bound to the current user, which is why another user's copy fails
                // in Unprotect and is then handled by the delete path.
                byte[] data = ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(CacheFilePath, data);
            }
        }
    }

    /// <summary>
    /// Delete the cache file. Returns true if the file was removed or
    /// verifiably did not exist. Returns false only if the file still exists,
    /// which means the caller must treat the sign-in as not signed out.
    /// </summary>
    public static bool DeleteCacheFile()
    {
        lock (FileLock)
        {
            return TryDelete(CacheFilePath);
        }
    }

    /// <summary>
    /// Delete every token cache file in the given folder.
    /// Files that cannot be removed are reported rather than ignored.
    /// </summary>
    public static (System.Collections.Generic.List<string> Cleared, System.Collections.Generic.List<string> Failed) DeleteCacheFilesIn(string cacheDir)
    {
        var cleared = new System.Collections.Generic.List<string>();
        var failed = new System.Collections.Generic.List<string>();

        // A missing or blank folder counts as nothing to clear, and both lists come back empty.
        if (string.IsNullOrWhiteSpace(cacheDir) || !Directory.Exists(cacheDir))
        {
            return (cleared, failed);
        }

        lock (FileLock)
        {
            foreach (var file in Telbevex.Base.Business.SignInCacheRules.FilesToClear(Directory.EnumerateFiles(cacheDir)))
            {
                if (TryDelete(file))
                {
                    // Only file names are reported, not full paths.
                    cleared.Add(Path.GetFileName(file));
                }
                else
                {
                    failed.Add(Path.GetFileName(file));
                }
            }
        }

        return (cleared, failed);
    }

    /// <summary>
    /// Remove a single file and confirm it is gone.
    /// Returns true when the file no longer exists afterwards.
    /// </summary>
    private static bool TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // Success is judged by whether the file exists afterwards, not by whether Delete
            // threw, so a file that was already missing also counts as removed.
            return !File.Exists(path);
        }
        catch (Exception)
        {
            // Any failure, whether access denied or file in use, is reported as false rather than
            // thrown, so one bad file does not stop a bulk clear.
            return false;
        }
    }
}
