namespace Telbevex.Base.Objects;

/// <summary>
/// Every object type in the system, by its stored numeric value.
/// </summary>
public enum ObjTypes {
   /// <summary>No type: the default value, which ObjFromType answers with null.</summary>
   Unknown = 0,
   /// <summary>
   /// Stored numeric values listed out of order. Each must stay unique and unchanged.
   /// </summary>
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
   /// <summary>
   /// The pivot-tree types are numbered out of declaration order, for example 619 comes before 618.
   /// </summary>
   PivotTree = 617,
   PivotTreeLevel = 619,
   PivotTreeLevelScope = 618,
   PivotTreeSavedScope = 624,
   PivotTreeSavedReport = 629,
   /// <summary>
   /// The values jump from 642 to 645, leaving 643 and 644 unused here.
   /// </summary>
   WBSSettings = 642,
   WorkPackageType = 645,
   ResourceRole = 646,
   ResourceAssignment = 647,
   ResourceBookingEvent = 651,
   LinkNode = 648,
   Linker = 649,
   NetworkMap = 650,
   AttributeSet = 652,
   /// <summary>
   /// Types that Telbevex.Ext.ADO EObj.Add gives a generated number (batch: 10 digits, task list: 8).
   /// </summary>
   Batch = 653,
   TaskList = 654,
}
