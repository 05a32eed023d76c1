/*
 * Binds one project-plan record to JSON through Newtonsoft.Json attributes and stores the values,
 * with no other behaviour. Each JsonProperty fixes the field's JSON name and its null rule, and
 * the attribute list uses Telbevex_Base_Objects_DataAtt.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_ProjectPlan 
    {
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int B { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int E { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// Activity_id and Parent_id are plain ints with DisallowNull, so {"parent_id":null} throws
        /// on read. An absent field leaves 0, which the class cannot tell apart from a sent 0.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("activity_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Activity_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("parent_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Parent_id { get; set; }
    
        /// <summary>
        /// DueDate is nullable, so a missing or null dueDate leaves it null, and a null DueDate is
        /// omitted when written.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("dueDate", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? DueDate { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        /// <summary>
        /// Stays null when systemAtts is absent or null; otherwise the serializer supplies a new
        /// list.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
