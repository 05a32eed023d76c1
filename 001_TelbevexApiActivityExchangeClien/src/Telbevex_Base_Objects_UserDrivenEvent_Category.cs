namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Objects_UserDrivenEvent_Category
    {
        None = 0,

        ActivityAlertCleared = 1,

        UserChangingState = 2,

        RecurringActivityGenerated = 3,

        ActivityLinkedToObject = 4,

        DueDateChanged = 5,

        ActivityUnlinkedFromObject = 6,

        UserRenamed = 7,

        ActivityCreated = 8,

        DesignChangesDetected = 9,

        BackInDesignScope = 10,

        NoLongerInDesignScope = 11,

        Orphaned = 12,

        AutoRenamed = 13,

        UserDeletedFileFromUde = 14,

        AssignExecutionTeam = 15,

        RemoveExecutionTeam = 16,

        ModifyAssignedTeamMembers = 17,

        ModifyAssignedUserCategory = 18,

        SysAdminBackendChange = 20,

        ActivityExecutionTeamsResync = 21,

        ActivitySignOffTeamsResync = 22,

        GenericIntegrationEvent = 23,

        ClientSpecific_SelroRia = 50,

        ClientSpecific_DorsaVia = 51,

        PivotTreeCreated = 1001,

        PivotTreeDeleted = 1002,

        PivotTreeEdited = 1003,

        ActivityRulesetCreated = 1101,

        ActivityRulesetDeleted = 1102,

        ActivityRulesetEdited = 1103,

        ActivityRulesetRan = 1104,
    }
}
