namespace Telbevex.Base.Business;

/// <summary>Which files it is safe to remove off this computer: only a copy inside the cache folder may go. A file is told apart by where it lives, not by flags.</summary>
public static class CachedFileRules
{
    /// <summary>Whether a path is inside the cache folder, not the folder itself. A broken path is not, so nothing is deleted by mistake.</summary>
    public static bool IsInsideCache(string? path, string? cacheRoot)
    {
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(cacheRoot)) return false;
        try
        {
            // GetFullPath resolves ".." segments, so a path that climbs out of the cache is not
            // taken as inside it.
            var full = Path.GetFullPath(path);
            // The separator added to the root keeps a sibling such as "cache2" from matching a
            // root of "cache".
            var root = Path.GetFullPath(cacheRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The length test excludes the cache folder itself; the comparison ignores case.
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception) { return false; }
    }

    /// <summary>Why Overwrite did not replace the local copy.</summary>
    public static string OverwriteBlockedMessage(string? fileName, Exception ex)
    {
        var reason = AttachmentReadRules.Reason(AttachmentReadRules.Classify(ex));
        return $"{(string.IsNullOrWhiteSpace(fileName) ? "The file" : "\"" + fileName + "\"")} {reason}{"\n\n"}The copy on this computer was not replaced. Close the file, then choose Overwrite again, or choose Open to use the copy you have.";
    }
}
