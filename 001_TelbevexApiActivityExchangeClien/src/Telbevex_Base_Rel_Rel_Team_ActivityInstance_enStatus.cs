namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Rel_Rel_Team_ActivityInstance_enStatus
    {
        None = 0,

        Inactive_needs_to_be_done_in_future_by_this_team = 1,

        Active_needs_action_from_this_team = 2,

        Inactive_already_passed_by_this_team = 3,

        Inactive_no_longer_assigned_to_this_team = 4,

        ProjectControl = 5,

        Inactive_bypassed_by_PC = 6,
    }
}
