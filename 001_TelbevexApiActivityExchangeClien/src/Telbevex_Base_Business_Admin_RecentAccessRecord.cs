namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Business_Admin_RecentAccessRecord
    {
        [Newtonsoft.Json.JsonProperty("s1", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S1 { get; set; }

        [Newtonsoft.Json.JsonProperty("s2", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S2 { get; set; }

        [Newtonsoft.Json.JsonProperty("s3", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S3 { get; set; }

        [Newtonsoft.Json.JsonProperty("s4", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S4 { get; set; }

        [Newtonsoft.Json.JsonProperty("s5", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S5 { get; set; }

        [Newtonsoft.Json.JsonProperty("s6", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S6 { get; set; }

        [Newtonsoft.Json.JsonProperty("s7", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S7 { get; set; }

        [Newtonsoft.Json.JsonProperty("s8", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S8 { get; set; }

        [Newtonsoft.Json.JsonProperty("s9", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string S9 { get; set; }

        [Newtonsoft.Json.JsonProperty("i1", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I1 { get; set; }

        [Newtonsoft.Json.JsonProperty("i2", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I2 { get; set; }

        [Newtonsoft.Json.JsonProperty("i3", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I3 { get; set; }

        [Newtonsoft.Json.JsonProperty("i4", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I4 { get; set; }

        [Newtonsoft.Json.JsonProperty("i5", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I5 { get; set; }
    }
}
