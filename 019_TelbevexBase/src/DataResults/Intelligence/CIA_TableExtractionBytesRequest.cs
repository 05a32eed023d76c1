using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence
{
    /// <summary>
    /// Sibling of the blobId-shaped table extraction request: the page travels
    /// as base64-encoded bytes rather than as a (blobId, pageNumber) tuple.
    /// </summary>
    public class CIA_TableExtractionBytesRequest
    {
        /// <summary>
        /// Base64 text of the page. The empty default means no page, not a null.
        /// </summary>
        [JsonProperty("pageBytes")]
        public string PageBytes { get; set; } = "";

        /// <summary>
        /// ModelId is nullable here; the response below always carries a string.
        /// </summary>
        [JsonProperty("modelId")]
        public string? ModelId { get; set; }
    }
}
