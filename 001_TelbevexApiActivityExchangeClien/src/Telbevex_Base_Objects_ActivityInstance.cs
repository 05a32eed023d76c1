namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_ActivityInstance
    {
        [Newtonsoft.Json.JsonProperty("A", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }

        [Newtonsoft.Json.JsonProperty("B", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int B { get; set; }

        [Newtonsoft.Json.JsonProperty("C", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }

        [Newtonsoft.Json.JsonProperty("D", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }

        [Newtonsoft.Json.JsonProperty("E", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }

        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("SystemAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("InstanceAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> InstanceAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("Execution_teamTelbevex_id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Execution_teamTelbevex_id { get; set; }

        [Newtonsoft.Json.JsonProperty("LastUserDrivenEvent_id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int LastUserDrivenEvent_id { get; set; }

        [Newtonsoft.Json.JsonProperty("LastModifiedDateTicks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? LastModifiedDateTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("DueDate_planned", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? DueDate_planned { get; set; }

        [Newtonsoft.Json.JsonProperty("FinishDate_planned", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? FinishDate_planned { get; set; }

        [Newtonsoft.Json.JsonProperty("FinishDate_actual", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? FinishDate_actual { get; set; }

        [Newtonsoft.Json.JsonProperty("StartDate_planned", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? StartDate_planned { get; set; }

        [Newtonsoft.Json.JsonProperty("TypePath", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TypePath { get; set; }

        [Newtonsoft.Json.JsonProperty("Assignments", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_CompositeObjects_ActivityAssignmentAndPlan> Assignments { get; set; }

        [Newtonsoft.Json.JsonProperty("UserDrivenEvents", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_UserDrivenEvent> UserDrivenEvents { get; set; }
    }
}
