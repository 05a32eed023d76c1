namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    /// <summary>
    /// The database a request is routed to; sent by name in the <c>X-DB-Target</c> header, per call
    /// (an operation's target argument) or per client (<c>DbTargetHandler</c>). Part 001's own
    /// code names it <c>Telbevex.Api.ActivityExchange.Client.DbTarget</c> (a project-level alias).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Api_ActivityExchange_Infrastructure_DbTarget
    {
        /// <summary>No target: the header is left unset, so the client's own target applies.</summary>
        DB_NONE = 0,

        /// <summary>The Telbevex master database (users, projects, teams, access).</summary>
        ActivityExchange = 1,

        /// <summary>The selected project's activity database.</summary>
        V6 = 2,

        /// <summary>The project's world (dad) database on the v6 server.</summary>
        V6Dad = 3,

        /// <summary>The project's world (dad) database on the v3 (MySQL / external data source) server.</summary>
        V3Dad = 4,
    }
}
