namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_KedgeThingContextOutput
    {
        [Newtonsoft.Json.JsonProperty("files", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeInheritedFileDto> Files { get; set; }

        [Newtonsoft.Json.JsonProperty("found", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Found { get; set; }

        [Newtonsoft.Json.JsonProperty("hierarchies", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeHierarchyPathDto> Hierarchies { get; set; }
    }
}
