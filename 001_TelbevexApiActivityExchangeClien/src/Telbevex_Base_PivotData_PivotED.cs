/*
 * Holds one pivot data row for Newtonsoft.Json and has no behaviour beyond its properties. The
 * value is stored as a string in V, with AttribDataType and Category as plain ints beside it. The
 * class performs no conversion of V based on them.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_PivotData_PivotED 
    {
        [global::Newtonsoft.Json.JsonProperty("eObj_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int EObj_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("attribute_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Attribute_id { get; set; }
    
        /// <summary>
        /// Depth is optional text, left null when missing.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("depth", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Depth { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("category", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Category { get; set; }
    
        /// <summary>
        /// V may be null or missing without error, and a null V is left out on write.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("v", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string V { get; set; }
    
        /// <summary>
        /// A missing attribDataType reads as 0, and a null one throws.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("attribDataType", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int AttribDataType { get; set; }
    
    
    }
}
