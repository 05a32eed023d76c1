namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_ActivityDeriveDueDatesOutput
    {
        [Newtonsoft.Json.JsonProperty("activitiesConsidered", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesConsidered { get; set; }

        [Newtonsoft.Json.JsonProperty("activitiesOverridden", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesOverridden { get; set; }

        [Newtonsoft.Json.JsonProperty("activitiesUnchanged", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesUnchanged { get; set; }

        [Newtonsoft.Json.JsonProperty("activitiesWritten", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesWritten { get; set; }

        [Newtonsoft.Json.JsonProperty("eventsRaised", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EventsRaised { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesInScope", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesInScope { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesWithoutWindow", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesWithoutWindow { get; set; }

        [Newtonsoft.Json.JsonProperty("activitiesRemaining", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivitiesRemaining { get; set; }
    }
}
