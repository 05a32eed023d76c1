namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_Base_Objects_ObjTypes
    {
        Unknown = 0,

        Root = 500,

        Client = 600,

        Asset = 504,

        Project = 601,

        Team = 607,

        User = 503,

        DataAtt = 501,

        DADXObj = 502,

        ActivityInstance = 611,

        ActivityRuleset = 612,

        ActivityTemplate = 610,

        BlobFile = 615,

        DbConnInfo = 613,

        Folder = 606,

        WorkPackage = 616,

        UserAccessEvent = 620,

        UserDrivenEvent = 614,

        ProjectPlan = 623,

        Dashboard = 626,

        FormattedOutput = 627,

        RelParentUserExtended = 628,

        PayloadReceipt = 630,

        RelActivityInstanceUserCategoryExtended = 631,

        UserQualification = 632,

        DeviceRegistration = 633,

        UserQualificationType = 634,

        PivotTree = 617,

        PivotTreeLevel = 619,

        PivotTreeLevelScope = 618,

        PivotTreeSavedScope = 624,

        PivotTreeSavedReport = 629,

        WBSSettings = 642,

        WorkPackageType = 645,

        ResourceRole = 646,

        ResourceAssignment = 647,

        ResourceBookingEvent = 651,

        LinkNode = 648,

        Linker = 649,

        NetworkMap = 650,

        AttributeSet = 652,
    }
}
