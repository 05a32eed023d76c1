using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence.Simulation
{
    /// <summary>
    /// Single message in a conversation (role/content only on the wire).
    /// </summary>
    public class Sim_ConversationMessage
    {
        /// <summary>
        /// Role is plain text checked by nothing here, so a misspelled role goes out unchanged.
        /// </summary>
        [JsonProperty("role")]
        public string Role { get; set; } = "";   // "system" | "user" | "assistant"

        [JsonProperty("content")]
        public string Content { get; set; } = "";
    }

    /// <summary>
    /// One turn of a multi-turn conversation. The caller keeps the whole
    /// history and ships it each turn, together with the system prompt and
    /// the new user prompt.
    /// </summary>
    public class Sim_ChatTurnRequest
    {
        /// <summary>
        /// The system prompt is sent separately from History, not as a history message.
        /// </summary>
        [JsonProperty("systemPrompt")]
        public string SystemPrompt { get; set; } = "";

        /// <summary>
        /// History is oldest first, and the new user prompt is not part of it. Appending the prompt
        /// here as well would send it twice.
        /// </summary>
        [JsonProperty("history")]
        public List<Sim_ConversationMessage> History { get; set; } = new();

        [JsonProperty("userPrompt")]
        public string UserPrompt { get; set; } = "";

        [JsonProperty("jsonSchemaName")]
        public string? JsonSchemaName { get; set; }

        [JsonProperty("jsonSchema")]
        public string? JsonSchema { get; set; }

        /// <summary>
        /// Zero unless set, as in the single-turn request.
        /// </summary>
        [JsonProperty("maxOutputTokens")]
        public int MaxOutputTokens { get; set; }

        [JsonProperty("temperature")]
        public float Temperature { get; set; }
    }
}
