namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_EvmsKpisRow 
    {
        [Newtonsoft.Json.JsonProperty("totalActivities", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalActivities { get; set; }

        [Newtonsoft.Json.JsonProperty("withLinesCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WithLinesCount { get; set; }

        [Newtonsoft.Json.JsonProperty("withActualsCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WithActualsCount { get; set; }

        [Newtonsoft.Json.JsonProperty("acceptedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int AcceptedCount { get; set; }

        [Newtonsoft.Json.JsonProperty("bacHours", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double BacHours { get; set; }

        [Newtonsoft.Json.JsonProperty("bacDollars", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double BacDollars { get; set; }

        [Newtonsoft.Json.JsonProperty("bcwpHours", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double BcwpHours { get; set; }

        [Newtonsoft.Json.JsonProperty("bcwpDollars", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double BcwpDollars { get; set; }

        [Newtonsoft.Json.JsonProperty("acwpHours", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double AcwpHours { get; set; }

        [Newtonsoft.Json.JsonProperty("acwpDollars", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double AcwpDollars { get; set; }

    }

}
