namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Rel_Rel_ActivityRuleset_Teams_enRequiredActions
    {
        None = 0,

        ForCompletion = 1,

        ForChecking = 2,
    }
}
