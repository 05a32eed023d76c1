namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Objects_DataAtt_Category
    {
        System = 1,

        User = 2,

        ActivityTemplate = 3,

        Project = 4,

        ExternalSummary = 5,

        ExternalSystem = 6,
    }
}
