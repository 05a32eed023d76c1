namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class Telbevex_L3_Operations_WbsImportP6ScheduleOutput
    {
        [Newtonsoft.Json.JsonProperty("dryRun", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool DryRun { get; set; }

        [Newtonsoft.Json.JsonProperty("foldersCreated", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FoldersCreated { get; set; }

        [Newtonsoft.Json.JsonProperty("foldersInFile", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int FoldersInFile { get; set; }

        [Newtonsoft.Json.JsonProperty("makesProjectP6Planned", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool MakesProjectP6Planned { get; set; }

        [Newtonsoft.Json.JsonProperty("touchedWorkPackageIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> TouchedWorkPackageIds { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesCreated", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesCreated { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesInFile", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesInFile { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesNotInFile", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesNotInFile { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesParentDiffers", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesParentDiffers { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesRelinked", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesRelinked { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesUnchanged", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesUnchanged { get; set; }

        [Newtonsoft.Json.JsonProperty("workPackagesUpdated", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WorkPackagesUpdated { get; set; }
    }
}
