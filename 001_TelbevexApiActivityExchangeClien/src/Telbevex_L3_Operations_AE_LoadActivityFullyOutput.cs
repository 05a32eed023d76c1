namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_LoadActivityFullyOutput
    {
        [Newtonsoft.Json.JsonProperty("activity", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericObj Activity { get; set; }

        [Newtonsoft.Json.JsonProperty("activitySystemAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L1_Objects_SystemAtt> ActivitySystemAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("assignedTeamMembers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L1_Objects_GenericObj> AssignedTeamMembers { get; set; }

        [Newtonsoft.Json.JsonProperty("assignedUserCategory", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssignedUserCategory { get; set; }

        [Newtonsoft.Json.JsonProperty("assignments", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_ActivityAssignmentRow> Assignments { get; set; }

        [Newtonsoft.Json.JsonProperty("dataRecHistory", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_DataRecHistoryRow> DataRecHistory { get; set; }

        [Newtonsoft.Json.JsonProperty("dataSignoffs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L0_Storage_MSSQL_Model_DataSignoffRow> DataSignoffs { get; set; }

        [Newtonsoft.Json.JsonProperty("instanceData", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L1_Objects_DataRec> InstanceData { get; set; }

        [Newtonsoft.Json.JsonProperty("ruleset", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericObj Ruleset { get; set; }

        [Newtonsoft.Json.JsonProperty("rulesetRel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericRel RulesetRel { get; set; }

        [Newtonsoft.Json.JsonProperty("template", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericObj Template { get; set; }

        [Newtonsoft.Json.JsonProperty("templateAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_TemplateAttRow> TemplateAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("worldMatch", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericRel WorldMatch { get; set; }
    }
}
