/*
 * Moves one project record between JSON and C# objects with Newtonsoft.Json and does nothing else.
 * Each property's JsonProperty attribute fixes its JSON name and its null rule. DisallowNull
 * fields may be missing but throw when sent as null. Default fields accept null. With default
 * serializer settings, a null reference value is left out on write, while int and bool fields are
 * always written.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_Project 
    {
        /// <summary>
        /// C is an int with DisallowNull, so {"c":null} throws JsonSerializationException on read,
        /// while {} leaves C at 0 and writing it back gives "c":0. A sent zero and a missing field
        /// look the same afterwards.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        /// <summary>
        /// D may be missing or null, and either way it stays null. A null D is left out of the
        /// written JSON rather than written as "d":null.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// A missing field reads as false, so a caller cannot tell an explicit false from an absent
        /// one.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("teamsMayPullBackApproved", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool TeamsMayPullBackApproved { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int B { get; set; }
    
        /// <summary>
        /// When planSource is missing, PlanSource keeps the enum's zero value, whether or not a
        /// member is declared for 0.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("planSource", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_Project_PlanSources PlanSource { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("isP6Planned", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsP6Planned { get; set; }
    
        /// <summary>
        /// A reference type with DisallowNull: a missing field leaves it null, a JSON null throws,
        /// and a null value is skipped on write. Read results still need a null check.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("p6ProgressWeights", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Business_Xer_ProgressWeights P6ProgressWeights { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("hasCustomP6ProgressWeights", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool HasCustomP6ProgressWeights { get; set; }
    
        /// <summary>
        /// Typed as object, so the serializer stores whatever it builds for untyped content, such
        /// as a JObject for a nested JSON object, rather than a generated class.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("dbAE", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public object DbAE { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("dbWorld", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public object DbWorld { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("dbInfoActivityExchange", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_DbConnInfo DbInfoActivityExchange { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("dbInfoWorld", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_DbConnInfo DbInfoWorld { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        /// <summary>
        /// When systemAtts is present, Newtonsoft.Json fills this ICollection&lt;T&gt; with a new
        /// List&lt;T&gt;. When it is missing or null the property stays null.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
