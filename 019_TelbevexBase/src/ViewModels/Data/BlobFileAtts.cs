using Telbevex.Base.Business;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data;

/// <summary>
/// What one resolved BLOB FILE reads back as client-side: the blob table id, the byte size,
/// the extension and the original name (<see cref="FileBlockRules.ReadBlobFileAtts"/>).
/// </summary>
/// <param name="BlobTableId">The blob-table row id.</param>
/// <param name="SizeBytes">The byte size at upload.</param>
/// <param name="Extension">The dotted extension (<c>.jpg</c>; <c>""</c> = no extension) — also
/// the download name suffix.</param>
/// <param name="OriginalName">The original file name; <c>null</c> when unset.</param>
public sealed record BlobFileAtts(
    int BlobTableId,
    long SizeBytes,
    string Extension,
    string? OriginalName)
{
    /// <summary>
    /// True when the extension is a raster image type (<see cref="FileBlockRules.IsImageExtension"/>).
    /// </summary>
    public bool IsImage => FileBlockRules.IsImageExtension(Extension);

    /// <summary>
    /// The friendly size text via <see cref="Helpers.GetBytesReadable"/>.
    /// </summary>
    public string SizeText => Helpers.GetBytesReadable(SizeBytes);
}
