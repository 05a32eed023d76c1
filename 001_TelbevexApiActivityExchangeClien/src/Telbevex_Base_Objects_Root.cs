/*
 * Holds one root record as read from or written to JSON by Newtonsoft.Json. Every member is an
 * auto-property whose JSON name and null rule come from its attribute. B is typed
 * Telbevex_Base_Objects_Root_RootStates, and A is the Telbevex_Base_Objects_ObjTypes enum.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_Root 
    {
        /// <summary>
        /// For {} B keeps the enum's 0 value, but for {"b":null} reading throws
        /// JsonSerializationException because of DisallowNull.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_Root_RootStates B { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        /// <summary>
        /// The only text field here. A null is kept as null on read and is not written.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        /// <summary>
        /// Stays null unless the JSON carries a systemAtts array.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
