namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AdminProjTeamUserReportAeSectionsOutput
    {
        [Newtonsoft.Json.JsonProperty("activityTypes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_DataResults_ActivityTypeReportRow> ActivityTypes { get; set; }

        [Newtonsoft.Json.JsonProperty("projectPivotTrees", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_DataResults_PivotTreeReportRow> ProjectPivotTrees { get; set; }

        [Newtonsoft.Json.JsonProperty("teamPivotTrees", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_DataResults_PivotTreeReportRow> TeamPivotTrees { get; set; }
    }
}
