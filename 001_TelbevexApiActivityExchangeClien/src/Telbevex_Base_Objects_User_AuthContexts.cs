namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Objects_User_AuthContexts
    {
        AzureCloud = 1,

        ActiveDirectory = 2,

        Sql = 3,

        NoAuth = 4,
    }
}
