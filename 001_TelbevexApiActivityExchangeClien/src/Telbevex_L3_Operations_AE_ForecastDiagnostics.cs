namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_ForecastDiagnostics
    {
        [Newtonsoft.Json.JsonProperty("activitiesInScope", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesInScope { get; set; }

        [Newtonsoft.Json.JsonProperty("committedOccurrences", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CommittedOccurrences { get; set; }

        [Newtonsoft.Json.JsonProperty("maxOccurrencesPerActivity", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int MaxOccurrencesPerActivity { get; set; }

        [Newtonsoft.Json.JsonProperty("projectedOccurrences", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ProjectedOccurrences { get; set; }

        [Newtonsoft.Json.JsonProperty("recurringActivities", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RecurringActivities { get; set; }

        [Newtonsoft.Json.JsonProperty("truncatedActivities", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TruncatedActivities { get; set; }

        [Newtonsoft.Json.JsonProperty("windowEnd", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset WindowEnd { get; set; }

        [Newtonsoft.Json.JsonProperty("windowStart", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset WindowStart { get; set; }
    }
}
