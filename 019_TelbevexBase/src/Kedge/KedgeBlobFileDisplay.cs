namespace Telbevex.Base.Kedge
{
    /// <summary>
    /// Display representation of a blob file, derived from a blob-format attribute record.
    /// </summary>
    /// <param name="FileName">File name.</param>
    /// <param name="Extension">File extension.</param>
    /// <param name="SizeBytes">File size in bytes.</param>
    /// <param name="BlobFileObjId">Blob file schema attribute identifier.</param>
    /// <param name="BlobRowId">Blob row identifier.</param>
    /// <param name="IsDerived">Whether file was extracted from a derived archive.</param>
    /// <param name="SourceName">Archive source attribute name when derived.</param>
    /// <param name="SourceDepth">Archive recursion depth when derived.</param>
    /// <param name="SourceObjId">Archive source schema attribute identifier when derived.</param>
    public sealed record KedgeBlobFileDisplay(string FileName, string? Extension, long SizeBytes, int BlobFileObjId, int BlobRowId, bool IsDerived, string SourceName = "", int SourceDepth = 0, int SourceObjId = 0)
    {
        /// <summary>Formatted metadata line (Extension · Size).</summary><returns>Meta string.</returns>
        public string Meta => $"{(Extension is { Length: > 0 } ext ? ext.ToUpperInvariant() : "FILE")} · {SizeDisplay}";

        /// <summary>Human-readable file size.</summary><returns>Size display string.</returns>
        public string SizeDisplay => SizeBytes switch
        {
            < 1024     => $"{SizeBytes} B",
            < 1_048_576 => $"{SizeBytes / 1024.0:0} KB",
            _          => $"{SizeBytes / 1024.0 / 1024.0:0.#} MB"
        };
    }
}
