namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_RunRulesetInput
    {
        [Newtonsoft.Json.JsonProperty("assetsDatabase", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssetsDatabase { get; set; }

        [Newtonsoft.Json.JsonProperty("assetsPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssetsPassword { get; set; }

        [Newtonsoft.Json.JsonProperty("assetsServer", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssetsServer { get; set; }

        [Newtonsoft.Json.JsonProperty("assetsUser", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssetsUser { get; set; }

        [Newtonsoft.Json.JsonProperty("rulesetId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RulesetId { get; set; }

        [Newtonsoft.Json.JsonProperty("userTelbevexId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int UserTelbevexId { get; set; }

        [Newtonsoft.Json.JsonProperty("worldSourceKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WorldSourceKind { get; set; }
    }
}
