using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence.Simulation
{
    /// <summary>
    /// Wire shape for a chat completion request. Carries the system + user
    /// prompt and an optional JSON schema declaration for the response.
    /// </summary>
    public class Sim_ChatCompletionRequest
    {
        [JsonProperty("systemPrompt")]
        public string SystemPrompt { get; set; } = "";

        [JsonProperty("userPrompt")]
        public string UserPrompt { get; set; } = "";

        /// <summary>
        /// The schema name and schema are both nullable. Leaving them null sends no response
        /// schema.
        /// </summary>
        [JsonProperty("jsonSchemaName")]
        public string? JsonSchemaName { get; set; }

        [JsonProperty("jsonSchema")]
        public string? JsonSchema { get; set; }

        /// <summary>
        /// An unset MaxOutputTokens goes out as 0, not as an omitted field.
        /// </summary>
        [JsonProperty("maxOutputTokens")]
        public int MaxOutputTokens { get; set; }

        /// <summary>
        /// Temperature also defaults to 0 when the caller does not set it.
        /// </summary>
        [JsonProperty("temperature")]
        public float Temperature { get; set; }
    }
}
