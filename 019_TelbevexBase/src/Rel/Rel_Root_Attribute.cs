/*
 * Gives each relation kind its own subclass of Rel whose rtA getter returns one fixed RelTypes
 * member, so the class an object is built from settles its relation kind. Every class is named
 * "Rel_" followed by the RelTypes member it returns, and no member is returned by more than one
 * class here, so kind and class map one to one. Rel_Temp is the one exception, keeping rtA as a
 * settable auto-property for a kind chosen at run time. Rel_ResourceAssignment_WorldAttribute is
 * the only class that adds a member, a second name for rtB.
 */
namespace Telbevex.Base.Rel;

/// <summary>
/// The only subclass with its own storage for rtA: it holds the default RelTypes value until a
/// caller assigns one, so it must be set before the relation means anything.
/// </summary>
public class Rel_Temp : Rel { public override RelTypes rtA { get; set; } }
/// <summary>
/// This getter, like each fixed one below, returns a constant and reads no stored value. The kind
/// therefore cannot drift after construction: for example, a new Rel_Root_Attribute reports
/// RelTypes.Root_Attribute before any other member is set.
/// </summary>
public class Rel_Root_Attribute : Rel { public override RelTypes rtA { get { return RelTypes.Root_Attribute; } } }
public class Rel_Root_Client : Rel { public override RelTypes rtA { get { return RelTypes.Root_Client; } } }
public class Rel_Root_TeamExternal : Rel { public override RelTypes rtA { get { return RelTypes.Root_TeamExternal; } } }

/// <summary>
/// A new kind follows the same pattern: a class named "Rel_" plus a RelTypes member whose getter
/// returns that member. Reusing a member already returned here would give two classes for one kind.
/// </summary>
public class Rel_Client_Asset : Rel { public override RelTypes rtA { get { return RelTypes.Client_Asset; } } }
public class Rel_Asset_Project : Rel { public override RelTypes rtA { get { return RelTypes.Asset_Project; } } }

/// <summary>
/// Nothing is stored for the kind, so changing the constant in a getter changes the kind reported
/// by every instance of that class, including any already loaded.
/// </summary>
public class Rel_Project_Attribute : Rel { public override RelTypes rtA { get { return RelTypes.Project_Attribute; } } }
public class Rel_Project_DbConnInfo : Rel { public override RelTypes rtA { get { return RelTypes.Project_DbConnInfo; } } }

public class Rel_Team_ActivityAttribute : Rel { public override RelTypes rtA { get { return RelTypes.Team_ActivityAttribute; } } }

public class Rel_User_BlobFile : Rel { public override RelTypes rtA { get { return RelTypes.User_BlobFile; } } }

public class Rel_WorkPackage_ActivityInstance : Rel { public override RelTypes rtA { get { return RelTypes.WorkPackage_ActivityInstance; } } }
public class Rel_WorkPackage_Dependency : Rel { public override RelTypes rtA { get { return RelTypes.WorkPackage_Dependency; } } }
public class Rel_ActivityInstance_Dependency : Rel { public override RelTypes rtA { get { return RelTypes.ActivityInstance_Dependency; } } }
/// <summary>
/// Both ends of this relation have the same kind in its name. The class records only the kind, not
/// which end plays which part.
/// </summary>
public class Rel_LinkNode_LinkNode : Rel { public override RelTypes rtA { get { return RelTypes.LinkNode_LinkNode; } } }
public class Rel_LinkNode_SavedScope : Rel { public override RelTypes rtA { get { return RelTypes.LinkNode_SavedScope; } } }
public class Rel_NetworkMap_LinkNode : Rel { public override RelTypes rtA { get { return RelTypes.NetworkMap_LinkNode; } } }
public class Rel_Project_NetworkMap : Rel { public override RelTypes rtA { get { return RelTypes.Project_NetworkMap; } } }
/// <summary>
/// Several classes, this one among them, are named after a single member with no "A_B" pair. The
/// rule is unchanged: the class name is still "Rel_" plus the member returned.
/// </summary>
public class Rel_NetworkMapViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.NetworkMapViewFolders; } } }

public class Rel_AttributeSet_Attribute : Rel { public override RelTypes rtA { get { return RelTypes.AttributeSet_Attribute; } } }
public class Rel_Project_AttributeSet : Rel { public override RelTypes rtA { get { return RelTypes.Project_AttributeSet; } } }
public class Rel_SetHeader_AttributeSet : Rel { public override RelTypes rtA { get { return RelTypes.SetHeader_AttributeSet; } } }
/// <summary>
/// Like the others, this class adds no fields or checks. Any rule about which objects may sit at
/// either end is not enforced by the class itself.
/// </summary>
public class Rel_Attribute_ShadowOf : Rel { public override RelTypes rtA { get { return RelTypes.Attribute_ShadowOf; } } }
public class Rel_AttributeViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.AttributeViewFolders; } } }
public class Rel_LinkNode_ActivityInstance : Rel { public override RelTypes rtA { get { return RelTypes.LinkNode_ActivityInstance; } } }
public class Rel_Parent_WBSSettings : Rel { public override RelTypes rtA { get { return RelTypes.Parent_WBSSettings; } } }
public class Rel_WBSViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.WBSViewFolders; } } }

public class Rel_ActivityRuleset_ActivityInstance : Rel { public override RelTypes rtA { get { return RelTypes.ActivityRuleset_ActivityInstance; } } }
public class Rel_ActivityRuleset_ActivityTemplate : Rel { public override RelTypes rtA { get { return RelTypes.ActivityRuleset_ActivityTemplate; } } }
public class Rel_ActivityTemplate_Attribute : Rel { public override RelTypes rtA { get { return RelTypes.ActivityTemplate_Attribute; } } }
public class Rel_Attribute_BlobFile : Rel { public override RelTypes rtA { get { return RelTypes.Attribute_BlobFile; } } }
public class Rel_Project_ActivityAttribute : Rel { public override RelTypes rtA { get { return RelTypes.Project_ActivityAttribute; } } }

/// <summary>
/// Grouping these classes into blocks has no effect on behaviour. Every class overrides only rtA,
/// and each is independent of the rest.
/// </summary>
public class Rel_Project_ActivityRuleset : Rel { public override RelTypes rtA { get { return RelTypes.Project_ActivityRuleset; } } }
public class Rel_Project_ChangeSet : Rel { public override RelTypes rtA { get { return RelTypes.Project_ChangeSet; } } }
public class Rel_Project_LogoBlobFile : Rel { public override RelTypes rtA { get { return RelTypes.Project_LogoBlobFile; } } }
public class Rel_RulesetFolder_LogoBlobFile : Rel { public override RelTypes rtA { get { return RelTypes.RulesetFolder_LogoBlobFile; } } }

public class Rel_Project_PivotTree : Rel { public override RelTypes rtA { get { return RelTypes.Project_PivotTree; } } }
public class Rel_PivotTree_PivotTreeLevel : Rel { public override RelTypes rtA { get { return RelTypes.PivotTree_PivotTreeLevel; } } }
public class Rel_PivotTreeLevel_PivotTreeLevelScope : Rel { public override RelTypes rtA { get { return RelTypes.PivotTreeLevel_PivotTreeLevelScope; } } }
public class Rel_PivotTree_SavedScope : Rel { public override RelTypes rtA { get { return RelTypes.PivotTree_SavedScope; } } }
public class Rel_Team_PivotTree : Rel { public override RelTypes rtA { get { return RelTypes.Team_PivotTree; } } }

public class Rel_SavedScope_Dashboard : Rel { public override RelTypes rtA { get { return RelTypes.SavedScope_Dashboard; } } }

public class Rel_Team_ActivityRuleset : Rel { public override RelTypes rtA { get { return RelTypes.Team_ActivityRuleset; } } }
public class Rel_Team_ActivityTemplate : Rel { public override RelTypes rtA { get { return RelTypes.Team_ActivityTemplate; } } }

public class Rel_ChangeSet_ChangeSetItem : Rel { public override RelTypes rtA { get { return RelTypes.ChangeSet_ChangeSetItem; } } }
public class Rel_Email_Parent_Attrib : Rel { public override RelTypes rtA { get { return RelTypes.Email_Parent_Attrib; } } }
public class Rel_Team_ChangeSet : Rel { public override RelTypes rtA { get { return RelTypes.Team_ChangeSet; } } }
public class Rel_ExternalActivity_ChangeSet : Rel { public override RelTypes rtA { get { return RelTypes.ExternalActivity_ChangeSet; } } }
public class Rel_User_ChangeSet : Rel { public override RelTypes rtA { get { return RelTypes.User_ChangeSet; } } }
public class Rel_UserDrivenEvent_BlobFile : Rel { public override RelTypes rtA { get { return RelTypes.UserDrivenEvent_BlobFile; } } }
public class Rel_RulesetViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.RulesetViewFolders; } } }
public class Rel_ReportsViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.ReportsViewFolders; } } }
public class Rel_ScopesViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.ScopesViewFolders; } } }
public class Rel_WorkPackageTypeViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.WorkPackageTypeViewFolders; } } }
public class Rel_Project_WorkPackageType : Rel { public override RelTypes rtA { get { return RelTypes.Project_WorkPackageType; } } }
public class Rel_WorkPackage_WorkPackageType : Rel { public override RelTypes rtA { get { return RelTypes.WorkPackage_WorkPackageType; } } }

public class Rel_ActivityRuleset_ResourceRole : Rel { public override RelTypes rtA { get { return RelTypes.ActivityRuleset_ResourceRole; } } }
public class Rel_ResourceRoleViewFolders : Rel { public override RelTypes rtA { get { return RelTypes.ResourceRoleViewFolders; } } }
public class Rel_Project_ResourceRole : Rel { public override RelTypes rtA { get { return RelTypes.Project_ResourceRole; } } }
/// <summary>
/// idE reads and writes rtB directly, so the two names share one value. Setting idE to 5 makes rtB
/// read 5, and assigning rtB later changes what idE returns.
/// </summary>
public class Rel_ResourceAssignment_WorldAttribute : Rel { public override RelTypes rtA { get { return RelTypes.ResourceAssignment_WorldAttribute; } } public int idE { get { return rtB; } set { rtB = value; } } }
public class Rel_ActivityInstance_ResourceRole : Rel { public override RelTypes rtA { get { return RelTypes.ActivityInstance_ResourceRole; } } }
public class Rel_ActivityInstance_BookingEvent : Rel { public override RelTypes rtA { get { return RelTypes.ActivityInstance_BookingEvent; } } }

public class Rel_PayloadReceipt_UserDrivenEvent : Rel { public override RelTypes rtA { get { return RelTypes.PayloadReceipt_UserDrivenEvent; } } }
/// <summary>
/// Like Rel_LinkNode_LinkNode, this relation joins two objects of the same kind. Which end is which
/// is not recorded by the class.
/// </summary>
public class Rel_PayloadReceipt_PayloadReceipt : Rel { public override RelTypes rtA { get { return RelTypes.PayloadReceipt_PayloadReceipt; } } }
public class Rel_PivotTree_UserDrivenEvent : Rel { public override RelTypes rtA { get { return RelTypes.PivotTree_UserDrivenEvent; } } }
public class Rel_ActivityRuleset_UserDrivenEvent : Rel { public override RelTypes rtA { get { return RelTypes.ActivityRuleset_UserDrivenEvent; } } }
public class Rel_User_UserQualification : Rel { public override RelTypes rtA { get { return RelTypes.User_UserQualification; } } }
public class Rel_UserQualification_BlobFile : Rel { public override RelTypes rtA { get { return RelTypes.UserQualification_BlobFile; } } }
public class Rel_User_DeviceRegistration : Rel { public override RelTypes rtA { get { return RelTypes.User_DeviceRegistration; } } }
public class Rel_ActivityRuleset_UserQualificationType : Rel { public override RelTypes rtA { get { return RelTypes.ActivityRuleset_UserQualificationType; } } }
/// <summary>
/// Each fixed class yields the same RelTypes member every time rtA is read. Code that switches on
/// rtA sees the same kind as code that tests the object's class.
/// </summary>
public class Rel_ActivityInstance_BlobFile : Rel { public override RelTypes rtA { get { return RelTypes.ActivityInstance_BlobFile; } } }
