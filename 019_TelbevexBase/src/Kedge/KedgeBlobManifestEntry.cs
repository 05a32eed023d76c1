namespace Telbevex.Base.Kedge
{
    /// <summary>Minimal blob record used for archive background loading.</summary>
    /// <param name="FileName">File name.</param>
    /// <param name="BlobRowId">Blob row identifier.</param>
    /// <param name="BlobFileObjId">Blob file schema attribute identifier.</param>
    /// <param name="SizeBytes">File size in bytes.</param>
    public sealed record KedgeBlobManifestEntry(string FileName, int BlobRowId, int BlobFileObjId, long SizeBytes);
}
