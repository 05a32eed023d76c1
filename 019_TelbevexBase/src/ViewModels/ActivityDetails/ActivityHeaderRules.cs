/*
 * Pure text rules for an activity page header. They strip a noun tag from an activity name to get
 * a verb, split a verb into a visit and leaf heading, and build a folder breadcrumb from the
 * nearest path segments. They also word each approval step's outcome and map file names or
 * captions to short type badges. All members are static and keep no state, so they can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails;

public static class ActivityHeaderRules
{
    public const string PageTitle = "Activity";

    public const string FolderSeparator = " › ";

    /// <summary>
    /// Removes a trailing noun tag, ignoring case, and then trims separator characters; for example
    /// "Inspect: Pump" with tag "pump" gives "Inspect".
    /// </summary>
    public static string Verb(string? activityName, string? nounTag)
    {
        var full = activityName ?? string.Empty;
        if (nounTag is { Length: > 0 })
        {
            var tag = nounTag;
            // The length check keeps a name that equals the tag from being stripped to nothing.
            if (full.EndsWith(tag, StringComparison.OrdinalIgnoreCase) && full.Length > tag.Length)
            {
                var stripped = full[..^tag.Length].TrimEnd(' ', ':', '-', '·', '(');
                // If only separators were left, the untouched full name is returned instead of an
                // empty verb.
                if (stripped.Length > 0)
                    return stripped;
            }
        }
        return full;
    }

    /// <summary>
    /// Splits at the last ": ", but only when there are at least two of them; for example "Visit:
    /// Site: Pump" gives ("Visit: Site", "Pump"), while "Visit: Pump" stays whole with an empty
    /// leaf.
    /// </summary>
    public static (string visit, string leaf) SplitHeading(string verb)
    {
        var v = verb ?? string.Empty;
        var first = v.IndexOf(": ", StringComparison.Ordinal);
        var last  = v.LastIndexOf(": ", StringComparison.Ordinal);
        // A trailing ": " with nothing after it also leaves the heading unsplit.
        if (first < 0 || last == first || last + 2 >= v.Length)
            return (v, string.Empty);
        return (v[..last].TrimEnd(), v[(last + 2)..].TrimStart());
    }

    public static IReadOnlyList<string> NearestFolders(string? path, int count = 2)
    {
        if (string.IsNullOrWhiteSpace(path))
            return Array.Empty<string>();
        // Both slash kinds separate segments, and empty or blank segments are dropped, so
        // "a\\b//c" gives a, b, c.
        var segments = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        return NearestFolders(segments, count);
    }

    public static IReadOnlyList<string> NearestFolders(IReadOnlyList<string>? segments, int count = 2)
    {
        if (segments == null || segments.Count == 0 || count <= 0)
            return Array.Empty<string>();
        // Keeps the last count segments in their original order; with a, b, c and count 2 the
        // result is b, c.
        var skip = Math.Max(0, segments.Count - count);
        return segments.Skip(skip).ToList();
    }

    public static string FolderPrefix(IReadOnlyList<string> nearest)
        => nearest.Count == 0 ? string.Empty : string.Join(FolderSeparator, nearest) + FolderSeparator;

    public static string StatusWithTeam(string status, string? activeTeamName)
        => string.IsNullOrWhiteSpace(activeTeamName) ? status : $"{status} · with {activeTeamName}";

    public static string StepOutcome(
        bool passed,
        bool bypassed,
        bool current,
        string? approvedDate,
        string? approvedName,
        string statusShortText)
    {
        // Precedence is passed, then bypassed, then current; an approved step shows the date and
        // name only when each is present.
        if (passed)
            return string.IsNullOrEmpty(approvedDate) ? "Approved" :
                   string.IsNullOrEmpty(approvedName) ? $"Approved {approvedDate}" : $"Approved {approvedDate} · {approvedName}";

        if (bypassed)
            return "Bypassed";

        return current
            ? (string.IsNullOrEmpty(statusShortText) ? "Awaiting action" : $"{statusShortText} · awaiting action")
            : "Not started";
    }

    public static string FileBadge(string fileName)
    {
        // The extension is taken without its dot and lower-cased; a name without an extension
        // yields "FILE".
        var ext = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
        return FileBadgeForExtension(ext);
    }

    public static string FileBadge(string fileName, string? caption)
    {
        var fromName = FileBadge(fileName);
        // The caption is used only when the name gave no known extension; a caption starting with
        // '.' is treated as a bare extension, and any other caption is parsed as a file name.
        if (fromName != "FILE")
            return fromName;

        var cap = (caption ?? string.Empty).Trim();
        return cap.StartsWith('.')
            ? FileBadgeForExtension(cap.TrimStart('.').ToLowerInvariant())
            : FileBadge(cap);
    }

    private static string FileBadgeForExtension(string ext)
        => ext switch
        {
            ""    => "FILE",
            "pdf" => "PDF",
            "png" or "jpg" or "gif" or "bmp" or "tif" or "jpeg" or "webp" or "heic" or "tiff" => "IMG",
            "doc" or "rtf" or "odt" or "docx"      => "DOC",
            "ods" or "xls" or "csv" or "xlsx" or "xlsm" => "XLS",
            "ppt" or "pptx"                        => "PPT",
            "rar" or "zip" or "7z" or "gz"         => "ZIP",
            "txt" or "log" or "md"                 => "TXT",
            "dwg" or "dxf"                         => "CAD",
            "mp4" or "mov" or "mkv" or "avi"       => "VID",
            "msg" or "eml"                         => "MAIL",
            _ => ext.Length <= 4 ? ext.ToUpperInvariant() : ext[..4].ToUpperInvariant()
        };

    /// <summary>
    /// Null, zero or negative counts give the bare title.
    /// </summary>
    public static string AttachmentsTitle(int? count)
        => count is > 0 ? $"Attachments · {count}" : "Attachments";
}
