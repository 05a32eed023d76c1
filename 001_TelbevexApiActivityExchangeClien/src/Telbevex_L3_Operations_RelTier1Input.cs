namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_RelTier1Input
    {
        [Newtonsoft.Json.JsonProperty("excludeObjIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ExcludeObjIds { get; set; }

        [Newtonsoft.Json.JsonProperty("relTypeIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> RelTypeIds { get; set; }

        [Newtonsoft.Json.JsonProperty("resultObjBValues", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ResultObjBValues { get; set; }

        [Newtonsoft.Json.JsonProperty("resultObjCValues", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ResultObjCValues { get; set; }

        [Newtonsoft.Json.JsonProperty("resultObjTypeIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ResultObjTypeIds { get; set; }

        [Newtonsoft.Json.JsonProperty("sourceChildId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SourceChildId { get; set; }

        [Newtonsoft.Json.JsonProperty("sourceParentId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SourceParentId { get; set; }

        [Newtonsoft.Json.JsonProperty("sourceRelTypeB", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SourceRelTypeB { get; set; }
    }
}
