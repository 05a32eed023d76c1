/*
 * Carries one relation record between JSON and C# through Newtonsoft.Json and only stores values.
 * It holds IdP and IdC, a Telbevex_Base_Rel_RelTypes enum in RtA, two int fields RtB and RtC, and
 * Seq. Each field's attribute sets its JSON name and null rule.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Rel_Rel 
    {
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// IdP and IdC are not checked against each other, so equal values, or 0 for a missing
        /// field, pass through.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("idP", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int IdP { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("idC", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int IdC { get; set; }
    
        /// <summary>
        /// Only RtA is an enum, while RtB and RtC are ints. When a field is missing, each takes its
        /// own type's default.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("rtA", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Rel_RelTypes RtA { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("rtB", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RtB { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("rtC", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RtC { get; set; }
    
        /// <summary>
        /// Seq reads 0 when absent, and the class does not order or renumber anything by it.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("seq", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Seq { get; set; }
    
    
    }
}
