namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_TrafficRouterCallInfo
    {
        [Newtonsoft.Json.JsonProperty("caller", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Caller { get; set; }

        [Newtonsoft.Json.JsonProperty("duplicatePayloadId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int DuplicatePayloadId { get; set; }

        [Newtonsoft.Json.JsonProperty("elapsed", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Elapsed { get; set; }

        [Newtonsoft.Json.JsonProperty("exceptionEncountered", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ExceptionEncountered { get; set; }

        [Newtonsoft.Json.JsonProperty("msgs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Msgs { get; set; }

        [Newtonsoft.Json.JsonProperty("timestamps", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_CompositeObjects_Tuples_Tuple2_DoubleString> Timestamps { get; set; }

        [Newtonsoft.Json.JsonProperty("result_int", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Result_int { get; set; }

        [Newtonsoft.Json.JsonProperty("result_ints", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> Result_ints { get; set; }

        [Newtonsoft.Json.JsonProperty("result_str", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Result_str { get; set; }
    }
}
