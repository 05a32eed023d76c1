namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Api_ActivityExchange_Controllers_AE_LinkedThingController_LinkedThingResponse
    {
        [Newtonsoft.Json.JsonProperty("kedgeAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Api_ActivityExchange_Controllers_AE_LinkedThingController_LinkedThingKedgeAttDto> KedgeAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("systemAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L1_Objects_SystemAtt> SystemAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("thing", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L1_Objects_GenericObj Thing { get; set; }
    }
}
