/*
 * Newtonsoft.Json request shape pairing one base64-encoded page with a system and a user prompt.
 * The schema name, schema and deployment name are optional strings left null when unused.
 */
using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence.Simulation
{
    /// <summary>
    /// Wire shape for a page analysis request. The PDF page travels as
    /// base64 inside pageBase64.
    /// </summary>
    public class Sim_PageAnalysisRequest
    {
        [JsonProperty("pageBase64")]
        public string PageBase64 { get; set; } = "";

        [JsonProperty("systemPrompt")]
        public string SystemPrompt { get; set; } = "";

        [JsonProperty("userPrompt")]
        public string UserPrompt { get; set; } = "";

        [JsonProperty("jsonSchemaName")]
        public string? JsonSchemaName { get; set; }

        [JsonProperty("jsonSchema")]
        public string? JsonSchema { get; set; }

        [JsonProperty("deploymentName")]
        public string? DeploymentName { get; set; }

        /// <summary>
        /// Both numeric settings stay 0 unless the caller sets them.
        /// </summary>
        [JsonProperty("maxOutputTokens")]
        public int MaxOutputTokens { get; set; }

        [JsonProperty("temperature")]
        public float Temperature { get; set; }
    }
}
