namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_Dad_LoadXObjRelationshipsOutput
    {
        [Newtonsoft.Json.JsonProperty("dadCategoryId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int DadCategoryId { get; set; }

        [Newtonsoft.Json.JsonProperty("containedChildren", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_Dad_ContainedChildRow> ContainedChildren { get; set; }

        [Newtonsoft.Json.JsonProperty("layerLinks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_Dad_RelationshipsLayerRow> LayerLinks { get; set; }

        [Newtonsoft.Json.JsonProperty("treeNodes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_Dad_RelationshipsItemRow> TreeNodes { get; set; }
    }
}
