namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_OperationsDashboardOutput
    {
        [Newtonsoft.Json.JsonProperty("agingBuckets", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_AgingBucketRow> AgingBuckets { get; set; }

        [Newtonsoft.Json.JsonProperty("forecast", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_ForecastMonthRow> Forecast { get; set; }

        [Newtonsoft.Json.JsonProperty("forecastDiagnostics", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L3_Operations_AE_ForecastDiagnostics ForecastDiagnostics { get; set; }

        [Newtonsoft.Json.JsonProperty("kpis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_Base_DataResults_Operations_spOps_Kpis_Row Kpis { get; set; }
    }
}
