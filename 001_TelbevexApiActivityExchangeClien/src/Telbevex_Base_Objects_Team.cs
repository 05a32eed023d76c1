/*
 * Represents one team record for Newtonsoft.Json serialization and only stores values. The
 * attributes set the JSON names and how null and missing fields are handled. Its fields match
 * Telbevex_Base_Objects_Root, except that B is typed Telbevex_Base_Objects_Team_TeamTypes.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_Team 
    {
        /// <summary>
        /// A missing b leaves B at the enum's 0 value, and a null b is rejected during reading.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_Team_TeamTypes B { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }
    
        /// <summary>
        /// Id, C and E read 0 when absent, so a 0 may mean either a sent zero or no field at all.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        /// <summary>
        /// Unlike the int fields, systemAtts may be null in the JSON without an error, because it
        /// uses Required.Default.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
