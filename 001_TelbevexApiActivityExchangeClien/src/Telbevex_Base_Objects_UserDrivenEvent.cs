/*
 * Carries one user-driven event record between JSON and C# with Newtonsoft.Json and only holds
 * values. Attributes fix each JSON name and whether null is allowed. Some values appear in more
 * than one form, such as a tick count beside a DateTimeOffset, separate date and time strings, and
 * an activity count beside an activity list. Nothing in the class keeps these pairs in step, so
 * setting one leaves the other unchanged. Nested lists use generated types for tuples, blob files
 * and data attributes.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_Objects_UserDrivenEvent 
    {
        [global::Newtonsoft.Json.JsonProperty("b", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int B { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("c", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int C { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("d", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string D { get; set; }
    
        /// <summary>
        /// E is typed Telbevex_Base_Objects_UserDrivenEvent_Category, unlike Project, Team or User,
        /// where E is an int. When e is absent, E keeps the enum's 0 value, and a JSON null throws.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("e", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_UserDrivenEvent_Category E { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Id { get; set; }
    
        /// <summary>
        /// UserComment and SystemComment are both optional text. Either may be null, and a null one
        /// is omitted from written JSON.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("userComment", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserComment { get; set; }
    
        /// <summary>
        /// StateBefore and StateAfter are separate ints with no check tying them together. Equal
        /// values, or 0 for an absent field, are accepted as they are.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("stateBefore", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int StateBefore { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("stateAfter", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int StateAfter { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("teamAE_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TeamAE_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("systemComment", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SystemComment { get; set; }
    
        /// <summary>
        /// ActivityCount is stored independently of the activities list. For a payload with
        /// "activityCount":3 and an activities array holding one entry, the class keeps 3 and a
        /// one-item list without complaint.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("activityCount", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivityCount { get; set; }
    
        /// <summary>
        /// Each entry is a Telbevex_Base_CompositeObjects_Tuples_Tuple2_IntString. A missing or
        /// null array leaves Activities null rather than empty.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("activities", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_CompositeObjects_Tuples_Tuple2_IntString> Activities { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("activityCountComment", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActivityCountComment { get; set; }
    
        /// <summary>
        /// DateLastModifiedTicks and DateLastModified are read separately. Changing
        /// DateLastModified does not update the tick count, and changing the tick count does not
        /// update DateLastModified.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("dateLastModifiedTicks", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public long DateLastModifiedTicks { get; set; }
    
        /// <summary>
        /// DateLastModified is non-nullable, so a missing dateLastModified leaves
        /// default(DateTimeOffset). That default is still written back out, because
        /// NullValueHandling.Ignore only skips nulls.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("dateLastModified", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset DateLastModified { get; set; }
    
        /// <summary>
        /// Date and Time are plain strings. The class does not parse them or combine them with
        /// DateLastModified.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("date", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Date { get; set; }
    
        /// <summary>
        /// Null when files is missing or null, and otherwise a new list of
        /// Telbevex_Base_Objects_BlobFile items.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("files", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_BlobFile> Files { get; set; }
    
        /// <summary>
        /// A list of email strings, null when absent. The class does not check entries for
        /// duplicates or format.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("notifiedEmails", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> NotifiedEmails { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("receipt_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Receipt_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("team", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Team { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("time", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Time { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("user", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string User { get; set; }
    
        /// <summary>
        /// Receipt_id, TeamAE_id and UserTelbevex_id are ints that read 0 when absent and throw
        /// when sent as null.
        /// </summary>
        [global::Newtonsoft.Json.JsonProperty("userTelbevex_id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int UserTelbevex_id { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("a", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_Objects_ObjTypes A { get; set; }
    
        [global::Newtonsoft.Json.JsonProperty("systemAtts", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> SystemAtts { get; set; }


    }
}
