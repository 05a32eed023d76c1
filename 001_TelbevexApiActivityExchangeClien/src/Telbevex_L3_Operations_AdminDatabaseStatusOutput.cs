namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AdminDatabaseStatusOutput
    {
        [Newtonsoft.Json.JsonProperty("dangling", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseUsageDto> Dangling { get; set; }

        [Newtonsoft.Json.JsonProperty("databases", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseStatusRowDto> Databases { get; set; }

        [Newtonsoft.Json.JsonProperty("masterDatabase", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MasterDatabase { get; set; }

        [Newtonsoft.Json.JsonProperty("masterServer", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MasterServer { get; set; }

        [Newtonsoft.Json.JsonProperty("servers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseServerDto> Servers { get; set; }
    }
}
