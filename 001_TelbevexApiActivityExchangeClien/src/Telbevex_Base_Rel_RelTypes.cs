namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Rel_RelTypes
    {
        Attribute_BlobFile = 20,

        Project_ActivityAttribute = 25,

        Project_ActivityRuleset = 27,

        Team_ActivityTemplate = 57,

        Team_ActivityAttribute = 58,

        Team_ActivityRuleset = 59,

        Attribute_WorldAttribute = 62,

        Attribute_WorldObject = 71,

        ActivityInstance_WorldObj = 37,

        ActivityInstance_BlobFile = 80,

        ActivityInstance_UserDrivenEvent = 39,

        ActivityInstance_UserCategory = 75,

        ActivityRuleset_ActivityInstance = 36,

        ActivityRuleset_ActivityTemplate = 29,

        ActivityRuleset_AppliesToWorldObj = 30,

        ActivityRuleset_Teams = 31,

        ActivityRuleset_UserQualificationType = 79,

        ActivityTemplate_Attribute = 26,

        Root_Attribute = 47,

        Root_Client = 15,

        Root_TeamExternal = 16,

        Root_User = 17,

        Client_Asset = 41,

        Client_Team = 7,

        Asset_Project = 6,

        Project_Attribute = 45,

        Project_DbConnInfo = 33,

        Project_User = 9,

        Project_Team = 60,

        Team_User = 2,

        User_BlobFile = 70,

        User_UserQualification = 76,

        User_DeviceRegistration = 78,

        Project_ChangeSet = 10,

        ChangeSet_ChangeSetItem = 14,

        ExternalActivity_ChangeSet = 13,

        Team_ChangeSet = 11,

        User_ChangeSet = 12,

        Parent_WBSSettings = 96,

        WBSViewFolders = 97,

        WorkPackage_ActivityInstance = 53,

        RulesetViewFolders = 61,

        ScopesViewFolders = 66,

        ReportsViewFolders = 73,

        Team_PivotTree = 55,

        Project_PivotTree = 28,

        PivotTree_PivotTreeLevel = 32,

        PivotTreeLevel_PivotTreeLevelScope = 51,

        PivotTreeLevelScope_WorldObj = 52,

        PivotTree_SavedScope = 68,

        SavedScope_Dashboard = 69,

        Email_Parent_Attrib = 65,

        Email_Parent_User = 43,

        Project_LogoBlobFile = 54,

        Team_ActivityInstance = 34,

        User_ActivityInstance = 56,

        UserDrivenEvent_BlobFile = 40,

        PayloadReceipt_UserDrivenEvent = 72,

        PivotTree_UserDrivenEvent = 74,

        UserQualification_BlobFile = 77,

        ActivityRuleset_UserDrivenEvent = 81,

        WorkPackage_Dependency = 95,

        WorkPackageTypeViewFolders = 106,

        Project_WorkPackageType = 107,

        WorkPackage_WorkPackageType = 108,

        ActivityRuleset_ResourceRole = 110,

        ResourceRoleViewFolders = 111,

        Project_ResourceRole = 112,

        ResourceAssignment_WorldAttribute = 113,

        ActivityInstance_Dependency = 114,

        LinkNode_LinkNode = 115,

        LinkNode_SavedScope = 116,

        NetworkMap_LinkNode = 117,

        Project_NetworkMap = 118,

        NetworkMapViewFolders = 119,

        AttributeSet_Attribute = 124,

        Project_AttributeSet = 125,

        SetHeader_AttributeSet = 126,

        Attribute_ShadowOf = 127,

        AttributeViewFolders = 128,

        RulesetFolder_LogoBlobFile = 129,

        PayloadReceipt_PayloadReceipt = 130,

        LinkNode_ActivityInstance = 120,

        ActivityInstance_ResourceRole = 121,

        ActivityInstance_BookingEvent = 122,

        WorkPackage_ExternalObj = 123,
    }
}
