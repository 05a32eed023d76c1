namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_AE_EvmsDashboardOutput
    {
        [Newtonsoft.Json.JsonProperty("kpis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Telbevex_L3_Operations_AE_EvmsKpisRow Kpis { get; set; }

        [Newtonsoft.Json.JsonProperty("folders", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsFolderRow> Folders { get; set; }

        [Newtonsoft.Json.JsonProperty("drillRows", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsDrillRow> DrillRows { get; set; }

        [Newtonsoft.Json.JsonProperty("markers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsSignoffMarkerRow> Markers { get; set; }

        [Newtonsoft.Json.JsonProperty("acwpWeekly", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsWeeklyDeltaRow> AcwpWeekly { get; set; }

        [Newtonsoft.Json.JsonProperty("bcwpWeekly", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsWeeklyDeltaRow> BcwpWeekly { get; set; }

        [Newtonsoft.Json.JsonProperty("bcwsAnchors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Telbevex_L3_Operations_AE_EvmsBcwsAnchorRow> BcwsAnchors { get; set; }
    }
}
