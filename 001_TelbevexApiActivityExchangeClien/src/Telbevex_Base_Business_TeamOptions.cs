namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Business_TeamOptions
    {
        [Newtonsoft.Json.JsonProperty("teamAE", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_Team TeamAE { get; set; }

        [Newtonsoft.Json.JsonProperty("TeamTelbevexId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TeamTelbevexId { get; set; }

        [Newtonsoft.Json.JsonProperty("EmailSubs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_CompositeObjects_Tuples_Tuple2_UserRel_Email_Parent_User> EmailSubs { get; set; }

        [Newtonsoft.Json.JsonProperty("PivotTrees", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_CompositeObjects_Tuples_Tuple2_IntString> PivotTrees { get; set; }
    }
}
