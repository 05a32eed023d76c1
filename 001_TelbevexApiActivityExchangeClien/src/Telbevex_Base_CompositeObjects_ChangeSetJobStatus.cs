namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_CompositeObjects_ChangeSetJobStatus
    {
        NotAJob = 0,

        Queued = 1,

        Running = 2,

        Done = 3,

        DoneWithFailures = 4,

        Failed = 5,

        Abandoned = 6,
    }
}
