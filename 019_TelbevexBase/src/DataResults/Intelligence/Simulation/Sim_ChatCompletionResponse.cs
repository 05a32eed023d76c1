using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence.Simulation
{
    /// <summary>
    /// Wire shape for a chat completion response. Errors are reported via
    /// Success + ErrorMessage.
    /// </summary>
    public class Sim_ChatCompletionResponse
    {
        /// <summary>
        /// Success defaults to false, so a reply lacking the field reads as a failure; check
        /// ErrorMessage then.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("responseText")]
        public string ResponseText { get; set; } = "";

        [JsonProperty("errorMessage")]
        public string? ErrorMessage { get; set; }

        [JsonProperty("promptTokens")]
        public int PromptTokens { get; set; }

        [JsonProperty("completionTokens")]
        public int CompletionTokens { get; set; }

        /// <summary>
        /// WasTruncated can be true on a successful reply, so ResponseText may be incomplete.
        /// </summary>
        [JsonProperty("wasTruncated")]
        public bool WasTruncated { get; set; }
    }
}
