namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_RollupRow
    {
        [Newtonsoft.Json.JsonProperty("acceptedTicks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? AcceptedTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("activityCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivityCount { get; set; }

        [Newtonsoft.Json.JsonProperty("approvedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ApprovedCount { get; set; }

        [Newtonsoft.Json.JsonProperty("maxDueDateTicks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? MaxDueDateTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("minDueDateTicks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? MinDueDateTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("scopeStateCounts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_ScopeStateCountRow> ScopeStateCounts { get; set; }

        [Newtonsoft.Json.JsonProperty("startedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int StartedCount { get; set; }

        [Newtonsoft.Json.JsonProperty("startedTicks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? StartedTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("stateCounts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_StateCountRow> StateCounts { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackageId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackageId { get; set; }
    }
}
