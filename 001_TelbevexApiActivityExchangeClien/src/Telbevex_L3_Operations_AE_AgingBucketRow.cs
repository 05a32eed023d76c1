namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_AgingBucketRow
    {
        [Newtonsoft.Json.JsonProperty("activityCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ActivityCount { get; set; }

        [Newtonsoft.Json.JsonProperty("bucketLabel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BucketLabel { get; set; }

        [Newtonsoft.Json.JsonProperty("bucketOrder", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int BucketOrder { get; set; }

        [Newtonsoft.Json.JsonProperty("maxDaysOverdue", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxDaysOverdue { get; set; }

        [Newtonsoft.Json.JsonProperty("totalDaysOverdue", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long TotalDaysOverdue { get; set; }
    }
}
