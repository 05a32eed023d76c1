namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_DataResults_Operations_spOps_Kpis_Row
    {
        [Newtonsoft.Json.JsonProperty("TotalActivities", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalActivities { get; set; }

        [Newtonsoft.Json.JsonProperty("ActiveCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActiveCount { get; set; }

        [Newtonsoft.Json.JsonProperty("FlaggedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FlaggedCount { get; set; }

        [Newtonsoft.Json.JsonProperty("AcceptedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int AcceptedCount { get; set; }

        [Newtonsoft.Json.JsonProperty("OverdueCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int OverdueCount { get; set; }

        [Newtonsoft.Json.JsonProperty("AtRiskCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int AtRiskCount { get; set; }

        [Newtonsoft.Json.JsonProperty("OnTrackCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int OnTrackCount { get; set; }

        [Newtonsoft.Json.JsonProperty("NoDueDateCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int NoDueDateCount { get; set; }

        [Newtonsoft.Json.JsonProperty("MaxDaysOverdue", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxDaysOverdue { get; set; }

        [Newtonsoft.Json.JsonProperty("AvgDaysOverdue", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? AvgDaysOverdue { get; set; }
    }
}
