/*
 * Plain data carriers serialized with Newtonsoft.Json, where each JsonProperty attribute fixes the
 * camelCase wire name, so renaming a C# property leaves the JSON unchanged while editing an
 * attribute string changes the wire contract. The response nests three item types, each held in a
 * list that starts empty, so a payload that omits a list still deserializes to an empty collection
 * rather than null. The token counts and redaction count are plain ints that stay 0 when absent.
 */
using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.Intelligence
{
    /// <summary>
    /// Response of the page interpretation path. Carries the classified
    /// table interpretations, the non-table elements, the cross-references,
    /// and the optional redacted PNG (inline as base64).
    /// </summary>
    public class CIA_PageInterpretationResponse
    {
        [JsonProperty("blobId")]
        public int BlobId { get; set; }

        [JsonProperty("deploymentName")]
        public string DeploymentName { get; set; } = "";

        [JsonProperty("pageSummary")]
        public string PageSummary { get; set; } = "";

        [JsonProperty("tableInterpretations")]
        public List<CIA_TableInterpretation> TableInterpretations { get; set; } = new();

        [JsonProperty("nonTableElements")]
        public List<CIA_NonTableElement> NonTableElements { get; set; } = new();

        [JsonProperty("crossReferences")]
        public List<CIA_CrossReference> CrossReferences { get; set; } = new();

        [JsonProperty("redactionsApplied")]
        public int RedactionsApplied { get; set; }

        [JsonProperty("promptTokens")]
        public int PromptTokens { get; set; }

        [JsonProperty("completionTokens")]
        public int CompletionTokens { get; set; }

        [JsonProperty("rawResponseJson")]
        public string RawResponseJson { get; set; } = "";

        /// <summary>
        /// Unlike the other strings this one is nullable and starts null, so a response with no
        /// image can be told apart from one carrying an empty string.
        /// </summary>
        [JsonProperty("redactedImagePngBase64")]
        public string? RedactedImagePngBase64 { get; set; }
    }

    public class CIA_TableInterpretation
    {
        [JsonProperty("tableIndex")]
        public int TableIndex { get; set; }

        /// <summary>
        /// Starts as "Other", so a table interpretation whose JSON omits classification still
        /// carries that value, because Newtonsoft keeps the initializer value for missing
        /// properties.
        /// </summary>
        [JsonProperty("classification")]
        public string Classification { get; set; } = "Other";

        [JsonProperty("purpose")]
        public string Purpose { get; set; } = "";

        [JsonProperty("notes")]
        public string Notes { get; set; } = "";
    }

    public class CIA_NonTableElement
    {
        /// <summary>
        /// Starts as "Other" for the same reason, so an element without a kind is never empty.
        /// </summary>
        [JsonProperty("kind")]
        public string Kind { get; set; } = "Other";

        [JsonProperty("text")]
        public string Text { get; set; } = "";
    }

    public class CIA_CrossReference
    {
        [JsonProperty("from")]
        public string From { get; set; } = "";

        [JsonProperty("to")]
        public string To { get; set; } = "";

        [JsonProperty("description")]
        public string Description { get; set; } = "";
    }
}
