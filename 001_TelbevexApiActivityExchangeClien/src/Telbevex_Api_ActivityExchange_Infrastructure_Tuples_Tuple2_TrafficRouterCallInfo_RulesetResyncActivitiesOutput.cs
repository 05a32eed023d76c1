namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;
    
    /// <summary>
    /// Wrapper for one or more return values.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_RulesetResyncActivitiesOutput
    {
        [Newtonsoft.Json.JsonProperty("item1", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_TrafficRouterCallInfo Item1 { get; set; }
    
        [Newtonsoft.Json.JsonProperty("item2", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L3_Operations_AE_RulesetResyncActivitiesOutput Item2 { get; set; }
    
    }

}

#pragma warning restore  1591
#pragma warning restore 108
#pragma warning restore 114
#pragma warning restore 472
#pragma warning restore 612
#pragma warning restore 1573
#pragma warning restore 1591
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
#pragma warning restore 8604
#pragma warning restore 8625
