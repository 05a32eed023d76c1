using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence
{
    /// <summary>
    /// Request for the blobId-shaped page interpretation path. Carries the
    /// blobId pointing at the uploaded page plus the table-extraction response.
    /// </summary>
    public class CIA_PageInterpretationRequest
    {
        /// <summary>
        /// BlobId stands in for the page bytes of the bytes-shaped request. Everything else matches
        /// field for field.
        /// </summary>
        [JsonProperty("blobId")]
        public int BlobId { get; set; }

        [JsonProperty("tables")]
        public CIA_TableExtractionResponse Tables { get; set; } = new();

        [JsonProperty("diagramType")]
        public string? DiagramType { get; set; }

        [JsonProperty("customPrompt")]
        public string? CustomPrompt { get; set; }

        [JsonProperty("deploymentName")]
        public string? DeploymentName { get; set; }

        /// <summary>
        /// Defaults to true, so an omitted flag still requests the redacted image.
        /// </summary>
        [JsonProperty("returnRedactedImage")]
        public bool ReturnRedactedImage { get; set; } = true;
    }
}
