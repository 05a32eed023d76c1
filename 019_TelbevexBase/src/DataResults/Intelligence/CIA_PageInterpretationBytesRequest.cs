using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence
{
    /// <summary>
    /// Request for the bytes-shaped page interpretation path: the page travels
    /// as encoded bytes together with its already-extracted tables.
    /// </summary>
    public class CIA_PageInterpretationBytesRequest
    {
        /// <summary>
        /// PageBytes is a string, so the bytes go over the wire in encoded text form. It defaults
        /// to "" rather than null.
        /// </summary>
        [JsonProperty("pageBytes")]
        public string PageBytes { get; set; } = "";

        /// <summary>
        /// Tables starts as an empty response, so it is non-null unless the payload sets it to
        /// null.
        /// </summary>
        [JsonProperty("tables")]
        public CIA_TableExtractionResponse Tables { get; set; } = new();

        [JsonProperty("diagramType")]
        public string? DiagramType { get; set; }

        [JsonProperty("customPrompt")]
        public string? CustomPrompt { get; set; }

        [JsonProperty("deploymentName")]
        public string? DeploymentName { get; set; }

        /// <summary>
        /// Defaults to true, so a payload that omits the flag still asks for the redacted image.
        /// </summary>
        [JsonProperty("returnRedactedImage")]
        public bool ReturnRedactedImage { get; set; } = true;
    }
}
