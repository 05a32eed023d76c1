/*
 * Stores one user record for JSON exchange through Newtonsoft.Json and has no other logic.
 * Attributes set each property's name and null handling. Alongside the C, D, E, Id, A and
 * SystemAtts fields it carries an email string and a Telbevex_Base_Objects_User_AuthContexts
 * value.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_User 
    {
        /// <summary>
        /// "b" holds a Telbevex_Base_Objects_User_AuthContexts value. A JSON null throws, and a
        /// missing field leaves the enum's default.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_User_AuthContexts B { get; set; }
    
        /// <summary>
        /// C and E are non-nullable ints. A JSON null for either throws, and a number outside the
        /// Int32 range fails during reading.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// Email uses Required.Default, so it may be missing or null. The class does no format
        /// checking on the text.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("email", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Email { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        /// <summary>
        /// Null unless the systemAtts array is present, in which case it becomes a new list of
        /// DataAtt items.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
