/*
 * Represents one pivot entry and its nested rows for Newtonsoft.Json, with no logic beyond
 * storage. Each row in Data is a Telbevex_Base_PivotData_PivotED, read under that class's own
 * attribute rules. Nothing here ties EObj_id to the rows' own eObj_id values.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_PivotData_PivotE 
    {
        /// <summary>
        /// EObj_id and Layer_id read 0 when absent and throw on a JSON null.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("eObj_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EObj_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("layer_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Layer_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int A { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int B { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        /// <summary>
        /// An entry with no data field and an entry with an empty data array differ after reading:
        /// the first gives null and the second gives an empty list.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("data", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_PivotData_PivotED> Data { get; set; }
    
    
    }
}
