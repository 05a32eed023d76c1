namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_ResourceAssignmentRow
    {
        [Newtonsoft.Json.JsonProperty("relId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RelId { get; set; }

        [Newtonsoft.Json.JsonProperty("assignmentId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int AssignmentId { get; set; }

        [Newtonsoft.Json.JsonProperty("resourceRoleId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ResourceRoleId { get; set; }

        [Newtonsoft.Json.JsonProperty("estimatedHoursPerUnit", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> EstimatedHoursPerUnit { get; set; }

        [Newtonsoft.Json.JsonProperty("estimatingUnitLabel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string EstimatingUnitLabel { get; set; }

        [Newtonsoft.Json.JsonProperty("estimatingFormula", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string EstimatingFormula { get; set; }
    }
}
