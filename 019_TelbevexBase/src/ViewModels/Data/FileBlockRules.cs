using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data;

/// <summary>
/// Pure rules for the activity Data tab's File/Image blocks: the file object id read, the
/// caption, the image extension/size auto-preview gate, the download-name composition, the
/// image MIME-type pick, and the BLOB FILE attribute walk.
/// </summary>
public static class FileBlockRules
{
    /// <summary>
    /// Images at or below this many bytes fetch and render automatically (4 MiB).
    /// </summary>
    public const long AutoDownloadImageMaxBytes = 4 * 1024 * 1024;

    /// <summary>Headline of the file blocks' own empty panel.</summary>
    public const string EmptyHeadline = "No file fields";

    /// <summary>
    /// The caption for a file block that has no file yet.
    /// </summary>
    public const string NoFileCaption = "(no file)";

    /// <summary>
    /// The two file blocks — BLOB FILE and IMAGE FILE.
    /// </summary>
    public static bool IsFileBlock(Objects.DataAtt.DataTypes t) =>
        t is Objects.DataAtt.DataTypes.AttachmentBlock or Objects.DataAtt.DataTypes.ImageBlock;

    /// <summary>
    /// The file blocks among an instance's attribute list, in template order; null entries are
    /// skipped and a <c>null</c> list gives an empty result.
    /// </summary>
    public static List<Objects.DataAtt> FileFields(IEnumerable<Objects.DataAtt>? instanceAtts) =>
        instanceAtts?.Where(da => da is not null && IsFileBlock(da.C)).ToList() ?? new List<Objects.DataAtt>();

    /// <summary>
    /// The file object id the file block's <c>v</c> holds. <c>v</c> may arrive as a boxed
    /// <c>long</c>, <c>int</c> or <c>double</c>, or as a numeric string; anything else reads as 0.
    /// </summary>
    public static int BlobFileObjId(Objects.DataAtt att)
    {
        // A missing attribute or DataRec reads as id 0.
        var raw = att?.DataRec?.v;
        if (raw is long lv) return (int)lv;
        if (raw is int iv) return iv;
        // A double is truncated toward zero, so 12.9 gives 12.
        if (raw is double dv) return (int)dv;
        // Any other boxed type, or a non-numeric string, gives 0.
        return raw is string s && long.TryParse(s, out var parsed) ? (int)parsed : 0;
    }

    /// <summary>
    /// The row's caption — <see cref="DataRowRules.LongDescription"/> first, then the
    /// attribute's <c>D</c> name.
    /// </summary>
    public static string Caption(Objects.DataAtt? att) =>
        att == null ? string.Empty : (DataRowRules.LongDescription(att) ?? att.D ?? string.Empty);

    /// <summary>
    /// True when the extension is a raster image type that can be rendered: png, jpg, jpeg,
    /// gif, bmp, webp — case-insensitive, after trim.
    /// </summary>
    public static bool IsImageExtension(string? ext) =>
        ext?.Trim().ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp";

    /// <summary>
    /// True when the block should auto-fetch and render: an image block with an image
    /// extension and <c>0 ≤ size ≤ AutoDownloadImageMaxBytes</c> (inclusive).
    /// </summary>
    public static bool ShouldAutoPreview(bool isImageBlock, string? extension, long sizeBytes) =>
        isImageBlock && IsImageExtension(extension) && sizeBytes >= 0 && sizeBytes <= AutoDownloadImageMaxBytes;

    /// <summary>
    /// The download/export name for a file block: the caption + the extension, unless the
    /// caption already ends with that extension. Empty caption → the original name, else
    /// <c>file-{id}{ext}</c>.
    /// </summary>
    public static string DownloadName(string? caption, BlobFileAtts? atts, int blobFileObjId)
    {
        // Without attributes or an extension, ext is "". In that case EndsWith is always true and
        // the caption is returned unchanged.
        var ext = atts?.Extension ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(caption))
            return caption.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? caption : caption + ext;
        // The original name is used only when the caption is blank or whitespace.
        if (!string.IsNullOrWhiteSpace(atts?.OriginalName)) return atts!.OriginalName!;
        // As a last resort the name is built from the id, such as "file-42.png", or "file-42" with
        // no extension.
        return $"file-{blobFileObjId}{ext}";
    }

    /// <summary>
    /// The image MIME type for an image extension; <c>null</c> for a non-image extension.
    /// </summary>
    public static string? ImageMimeType(string? ext) => ext?.Trim().ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".bmp" => "image/bmp",
        ".webp" => "image/webp",
        _ => null,
    };

    /// <summary>BLOB table id attribute id.</summary>
    private static readonly int BlobTableIdAttId = SlotId(Objects.BlobFile.SysAttIdx.BlobTable_id);
    /// <summary>Byte-size attribute id.</summary>
    private static readonly int BlobSizeAttId = SlotId(Objects.BlobFile.SysAttIdx.BlobSize);
    /// <summary>Original-name attribute id.</summary>
    private static readonly int OriginalNameAttId = SlotId(Objects.BlobFile.SysAttIdx.OriginalName);
    /// <summary>File-extension attribute id.</summary>
    private static readonly int FileExtensionAttId = SlotId(Objects.BlobFile.SysAttIdx.FileExtension);

    /// <summary>Resolve a BLOB FILE SystemAtts slot's attribute id from a fresh definition.</summary>
    private static int SlotId(Objects.BlobFile.SysAttIdx slot) =>
        new Objects.BlobFile().SystemAtts[(int)slot].id;

    /// <summary>
    /// Read a BLOB FILE's attributes into <see cref="BlobFileAtts"/>. Missing attributes keep
    /// the defaults (0 / 0 / "" / null).
    /// </summary>
    public static BlobFileAtts ReadBlobFileAtts(IEnumerable<Objects.DataAtt>? atts)
    {
        // These defaults are what the record carries for any attribute that is absent.
        int blobTableId = 0;
        long sizeBytes = 0;
        string extension = string.Empty;
        string? originalName = null;
        if (atts != null)
            foreach (var att in atts)
            {
                // Null entries are skipped, so a partly filled list still reads.
                if (att == null) continue;
                var v = att.DataRec?.v;
                // Attribute ids are compared against the slot ids resolved once when the class is
                // first used. If an id appears twice, the later entry overwrites the earlier one.
                if (att.id == BlobTableIdAttId) blobTableId = (int)ToLong(v);
                else if (att.id == BlobSizeAttId) sizeBytes = ToLong(v);
                else if (att.id == FileExtensionAttId) extension = v?.ToString() ?? string.Empty;
                else if (att.id == OriginalNameAttId) originalName = v?.ToString();
            }
        return new BlobFileAtts(blobTableId, sizeBytes, extension, originalName);
    }

    /// <summary>
    /// Any boxed int/long/double or a numeric string → long; else 0.
    /// </summary>
    private static long ToLong(object? raw) => raw switch
    {
        int i => i,
        long l => l,
        double d => (long)d,
        _ => double.TryParse(raw?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : 0L,
    };
}
