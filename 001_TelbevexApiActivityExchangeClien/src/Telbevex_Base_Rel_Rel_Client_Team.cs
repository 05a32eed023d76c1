/*
 * Binds a relation record to JSON with Newtonsoft.Json through attribute-named auto-properties. It
 * has no base type and no conversion to or from Telbevex_Base_Rel_Rel, so moving data between the
 * two classes means copying each property by hand.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Rel_Rel_Client_Team 
    {
        /// <summary>
        /// This shape repeats the fields of Telbevex_Base_Rel_Rel but declares "rtA" last.
        /// Newtonsoft.Json matches fields by name, so the declared order only affects the order
        /// fields are written.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// IdP and IdC are ints with DisallowNull: a missing field gives 0, and a null throws.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("idP", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int IdP { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("idC", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int IdC { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("rtB", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RtB { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("rtC", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RtC { get; set; }
    
        /// <summary>
        /// Seq follows the same rule as in Telbevex_Base_Rel_Rel and reads 0 when missing.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("seq", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Seq { get; set; }
    
        /// <summary>
        /// RtA keeps the Telbevex_Base_Rel_RelTypes enum type. For {"rtA":null} reading throws, and
        /// for a payload without rtA it holds the enum's 0 value.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("rtA", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Rel_RelTypes RtA { get; set; }
    }
}
