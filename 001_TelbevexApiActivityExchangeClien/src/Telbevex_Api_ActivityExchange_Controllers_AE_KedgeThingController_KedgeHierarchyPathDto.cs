namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeHierarchyPathDto
    {
        [Newtonsoft.Json.JsonProperty("rootFolderId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RootFolderId { get; set; }

        [Newtonsoft.Json.JsonProperty("rootFolderName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RootFolderName { get; set; }

        [Newtonsoft.Json.JsonProperty("segments", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeHierarchySegmentDto> Segments { get; set; }
    }
}
