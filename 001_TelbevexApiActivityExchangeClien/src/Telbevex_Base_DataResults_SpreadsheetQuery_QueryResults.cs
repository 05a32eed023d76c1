namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_Base_DataResults_SpreadsheetQuery_QueryResults
    {
        [Newtonsoft.Json.JsonProperty("AvailableTemplateAtts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_DataAtt> AvailableTemplateAtts { get; set; }

        [Newtonsoft.Json.JsonProperty("AvailablePlannedTypes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_Objects_ActivityRuleset> AvailablePlannedTypes { get; set; }

        [Newtonsoft.Json.JsonProperty("RowCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RowCount { get; set; }

        [Newtonsoft.Json.JsonProperty("UnorderedResultList", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_Base_DataResults_SpreadsheetQuery_QueryRowRecord> UnorderedResultList { get; set; }

        [Newtonsoft.Json.JsonProperty("xo_ids", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> Xo_ids { get; set; }
    }
}
