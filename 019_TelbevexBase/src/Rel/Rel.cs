/*
 * Defines the base relationship record linking a parent instance id (idP) to a child instance id
 * (idC), with two int dialect slots (rtB, rtC), a Seq and a virtual rtA, plus two static
 * factories. Subclasses fix rtA by overriding it with a constant, and several reread rtB or rtC as
 * a typed enum or as an extra id named idE. RelFromParentChildTypes picks a subclass from a parent
 * and child ObjTypes pair and returns null for pairs it does not list. RelFromType maps a RelTypes
 * value to its subclass and throws for any value without a case. Both hand back an object with
 * every int field at 0 for the caller to fill.
 */
using System;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// 
    /// A relationship links a parent instance (idP) to a child instance (idC).
    /// 
    /// Each relationship type represents a different relationship and hence different
    /// associated data. Dialects increase the number of uniquely named ways that these
    /// relationships could be configured <i>within the confines of what they actually
    /// represent</i>. 
    /// 
    /// Dialects are maintained by recording the type within one or both rtB or rtC fields.
    /// 
    /// Remember, it is a RELATIONSHIP, so the description of the relationship requires a
    /// direction. In other words, the relationship type is not duplicated, i.e. there is
    /// only one type per pair of parent and child types.
    /// 
    /// </summary>
    public class Rel
    {
        /// <summary>
        /// Key of this relationship record; the constructor leaves it at 0, and
        /// Rel_Parent_User.ForMembership copies in the relId it is given.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Parent instance id. ForMembership in Rel_Parent_User puts the team id here when
        /// teamTelbevexId is above 0 and the project id otherwise, so a team membership's parent is
        /// the team.
        /// </summary>
        public int idP { get; set; }
        /// <summary>
        /// Child instance id; for a membership built by ForMembership this is the user's id.
        /// </summary>
        public int idC { get; set; }

        /// <summary>
        /// The TypeA (i.e. base determining type) to which this relationship
        /// is set. Used to avoid runtime type inspections.
        /// </summary>
        public virtual RelTypes rtA { get; set; }

        /// <summary>
        /// All intances of this class can use the rtB to designate
        /// dialects.      
        /// </summary>
        public int rtB { get; set; }

        /// <summary>
        /// All intances of this class can use the rtC to designate
        /// dialects.      
        /// </summary>
        public int rtC { get; set; }

        /// <summary>
        /// All intances of this class can use the Seq to specify a sequence
        /// (which would otherwise be ambiguous). 
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// Zeroes all six int fields explicitly; rtA is not assigned because each subclass returns
        /// a constant from its override.
        /// </summary>
        public Rel()
        {
            id = 0;
            idP = 0;
            idC = 0;
            Seq = 0;
            // A zero rtB reads differently in each subclass: Rel_Email_Parent_User sees
            // enAlertType.None, while Rel_Project_User and Rel_Team_User see enStatus.New, so a
            // fresh membership already reports the new-account status text.
            rtB = 0;
            // A zero rtC is enRole.None for the membership classes, which Rel_Project_User
            // describes as no access to the project.
            rtC = 0;
        }

        /// <summary>
        /// Chooses a subclass from a parent and child object type. The specific pairs come first,
        /// and the broad test at the end accepts Project, Team or Folder as parent with Folder or
        /// WorkPackage as child. For example, (Project, DataAtt) gives
        /// Rel_Project_ActivityAttribute, (Folder, WorkPackage) gives Rel_WBSViewFolders, and
        /// (Team, DataAtt) matches nothing, so it returns null.
        /// </summary>
        public static Rel RelFromParentChildTypes(ObjTypes parent, ObjTypes child)
        {
            // Stays null when no branch matches, so callers get null rather than the exception
            // that RelFromType throws.
            Rel retVal = null;

            // A DataAtt child under a Project maps to the activity-attribute class. Further down,
            // both the Project and the Team pairing with WBSSettings give the same
            // Rel_Parent_WBSSettings class.
            if (parent == ObjTypes.Project && child == ObjTypes.DataAtt)
                retVal = new Rel_Project_ActivityAttribute();
            else if (parent == ObjTypes.Project && child == ObjTypes.ActivityRuleset)
                retVal = new Rel_Project_ActivityRuleset();

            else if (parent == ObjTypes.Project && child == ObjTypes.PivotTree)
                retVal = new Rel_Project_PivotTree();
            else if (parent == ObjTypes.Team && child == ObjTypes.PivotTree)
                retVal = new Rel_Team_PivotTree();

            else if (parent == ObjTypes.Project && child == ObjTypes.WBSSettings)
                retVal = new Rel_Parent_WBSSettings();
            else if (parent == ObjTypes.Team && child == ObjTypes.WBSSettings)
                retVal = new Rel_Parent_WBSSettings();


            else if (
                (parent == ObjTypes.Project || parent == ObjTypes.Team || parent == ObjTypes.Folder) &&
               (child == ObjTypes.Folder || child == ObjTypes.WorkPackage)
                )
                retVal = new Rel_WBSViewFolders();

            // The object comes back with rtA fixed by its class and every other field still 0.
            return retVal;
        }

        /// <summary>
        /// Creates an empty instance of the subclass for type. Every case assigns a new object, so
        /// the only outcomes are a non-null Rel or the exception in the default branch. No fields
        /// are filled beyond what the constructor sets.
        /// </summary>
        public static Rel RelFromType(RelTypes type)
        {
            Rel R = null;
            switch (type)
            {
                case RelTypes.Root_Attribute:
                    R = new Rel_Root_Attribute();
                    break;
                case RelTypes.Root_Client:
                    R = new Rel_Root_Client();
                    break;
                case RelTypes.Root_TeamExternal:
                    R = new Rel_Root_TeamExternal();
                    break;
                // Root_User, Project_User and Team_User share the Rel_Parent_User base, which
                // reads rtB as enStatus and rtC as enRole; Rel_Root_User ignores both and reports
                // no role.
                case RelTypes.Root_User:
                    R = new Rel_Root_User();
                    break;

                case RelTypes.Client_Asset:
                    R = new Rel_Client_Asset();
                    break;
                case RelTypes.Client_Team:
                    R = new Rel_Client_Team();
                    break;

                case RelTypes.Asset_Project:
                    R = new Rel_Asset_Project();
                    break;

                case RelTypes.Project_Attribute:
                    R = new Rel_Project_Attribute();
                    break;
                case RelTypes.Project_DbConnInfo:
                    R = new Rel_Project_DbConnInfo();
                    break;
                case RelTypes.Project_Team:
                    R = new Rel_Project_Team();
                    break;
                // RelFromParentChildTypes never produces this class, but
                // Rel_Parent_User.ForMembership does when teamTelbevexId is 0 or below.
                case RelTypes.Project_User:
                    R = new Rel_Project_User();
                    break;

                case RelTypes.Team_ActivityAttribute:
                    R = new Rel_Team_ActivityAttribute();
                    break;
                case RelTypes.Team_User:
                    R = new Rel_Team_User();
                    break;

                case RelTypes.User_BlobFile:
                    R = new Rel_User_BlobFile();
                    break;
                case RelTypes.User_DeviceRegistration:
                    R = new Rel_User_DeviceRegistration();
                    break;
                case RelTypes.User_UserQualification:
                    R = new Rel_User_UserQualification();
                    break;
                   
                case RelTypes.Project_PivotTree:
                    R = new Rel_Project_PivotTree();
                    break;
                case RelTypes.PivotTree_PivotTreeLevel:
                    R = new Rel_PivotTree_PivotTreeLevel();
                    break;
                case RelTypes.PivotTreeLevel_PivotTreeLevelScope:
                    R = new Rel_PivotTreeLevel_PivotTreeLevelScope();
                    break;
                // This class, like the WorldObj, WorldAttribute and ExternalObj classes, exposes
                // idE as a second name for rtB.
                case RelTypes.PivotTreeLevelScope_WorldObj:
                    R = new Rel_PivotTreeLevelScope_WorldObj();
                    break;
                // RelFromParentChildTypes also returns this class for the pair (Team, PivotTree).
                case RelTypes.Team_PivotTree:
                    R = new Rel_Team_PivotTree();
                    break;
                case RelTypes.PivotTree_SavedScope:
                    R = new Rel_PivotTree_SavedScope();
                    break;
                case RelTypes.SavedScope_Dashboard:
                    R = new Rel_SavedScope_Dashboard();
                    break;
                
                // One class serves WBSSettings under either parent; RelFromParentChildTypes
                // returns it for both Project and Team.
                case RelTypes.Parent_WBSSettings:
                    R = new Rel_Parent_WBSSettings();
                    break;

                // RelFromParentChildTypes returns this same class for Project, Team or Folder
                // parents with Folder or WorkPackage children.
                case RelTypes.WBSViewFolders:
                    R = new Rel_WBSViewFolders();
                    break;

                case RelTypes.WorkPackage_ActivityInstance:
                    R = new Rel_WorkPackage_ActivityInstance();
                    break;

                case RelTypes.WorkPackage_Dependency:
                    R = new Rel_WorkPackage_Dependency();
                    break;

                    case RelTypes.WorkPackage_ExternalObj:
                    R = new Rel_WorkPackage_ExternalObj();
                    break;

                    case RelTypes.ActivityInstance_Dependency:
                    R = new Rel_ActivityInstance_Dependency();
                    break;

                case RelTypes.Attribute_BlobFile:
                    R = new Rel_Attribute_BlobFile();
                    break;

                case RelTypes.Attribute_WorldAttribute:
                    R = new Rel_Attribute_WorldAttribute();
                    break;

                case RelTypes.Attribute_WorldObject:
                    R = new Rel_Attribute_WorldObject();
                    break;

                case RelTypes.Email_Parent_Attrib:
                    R = new Rel_Email_Parent_Attrib();
                    break;

                // Rel_Email_Parent_User reads rtB as an alert type and rtC as a subscription type.
                case RelTypes.Email_Parent_User:
                    R = new Rel_Email_Parent_User();
                    break;

                // RelFromParentChildTypes also reaches this class through the pair (Project,
                // DataAtt).
                case RelTypes.Project_ActivityAttribute:
                    R = new Rel_Project_ActivityAttribute();
                    break;

                case RelTypes.Project_ChangeSet:
                    R = new Rel_Project_ChangeSet();
                    break;

                case RelTypes.Project_ActivityRuleset:
                    R = new Rel_Project_ActivityRuleset();
                    break;

                case RelTypes.Team_ActivityRuleset:
                    R = new Rel_Team_ActivityRuleset();
                    break;
                case RelTypes.Team_ActivityTemplate:
                    R = new Rel_Team_ActivityTemplate();
                    break;

                case RelTypes.Project_LogoBlobFile:
                    R = new Rel_Project_LogoBlobFile();
                    break;

                case RelTypes.ChangeSet_ChangeSetItem:
                    R = new Rel_ChangeSet_ChangeSetItem();
                    break;

                // Rel_Team_ActivityInstance reads rtB with the enRequiredActions flags of
                // Rel_ActivityRuleset_Teams and rtC as its own enStatus.
                case RelTypes.Team_ActivityInstance:
                    R = new Rel_Team_ActivityInstance();
                    break;

                case RelTypes.Team_ChangeSet:
                    R = new Rel_Team_ChangeSet();
                    break;

                case RelTypes.ExternalActivity_ChangeSet:
                    R = new Rel_ExternalActivity_ChangeSet();
                    break;

                case RelTypes.User_ChangeSet:
                    R = new Rel_User_ChangeSet();
                    break;

                case RelTypes.ActivityInstance_WorldObj:
                    R = new Rel_ActivityInstance_WorldObj();
                    break;

                case RelTypes.ActivityInstance_UserDrivenEvent:
                    R = new Rel_ActivityInstance_UserDrivenEvent();
                    break;

                case RelTypes.ActivityInstance_BlobFile:
                    R = new Rel_ActivityInstance_BlobFile();
                    break;

                case RelTypes.ActivityInstance_UserCategory:
                    R = new Rel_ActivityInstance_UserCategory();
                    break;

                case RelTypes.ActivityRuleset_ActivityInstance:
                    R = new Rel_ActivityRuleset_ActivityInstance();
                    break;

                case RelTypes.ActivityRuleset_ActivityTemplate:
                    R = new Rel_ActivityRuleset_ActivityTemplate();
                    break;

                case RelTypes.ActivityRuleset_AppliesToWorldObj:
                    R = new Rel_ActivityRuleset_AppliesToWorldObj();
                    break;

                // Rel_ActivityRuleset_Teams reads rtB as enRequiredActions flags; for example, 3
                // means ForCompletion plus ForChecking.
                case RelTypes.ActivityRuleset_Teams:
                    R = new Rel_ActivityRuleset_Teams();
                    break;

                case RelTypes.ActivityTemplate_Attribute:
                    R = new Rel_ActivityTemplate_Attribute();
                    break;

                case RelTypes.User_ActivityInstance:
                    R = new Rel_User_ActivityInstance();
                    break;

                case RelTypes.UserDrivenEvent_BlobFile:
                    R = new Rel_UserDrivenEvent_BlobFile();
                    break;

                    case RelTypes.UserQualification_BlobFile:
                        R = new Rel_UserQualification_BlobFile();
                        break;


                 case RelTypes.RulesetViewFolders:
                    R = new Rel_RulesetViewFolders();
                    break;

                case RelTypes.ReportsViewFolders:
                    R = new Rel_ReportsViewFolders();
                    break;

                case RelTypes.ScopesViewFolders:
                    R = new Rel_ScopesViewFolders();
                    break;

                case RelTypes.WorkPackageTypeViewFolders:
                    R = new Rel_WorkPackageTypeViewFolders();
                    break;

                case RelTypes.Project_WorkPackageType:
                    R = new Rel_Project_WorkPackageType();
                    break;

                case RelTypes.WorkPackage_WorkPackageType:
                    R = new Rel_WorkPackage_WorkPackageType();
                    break;

                    case RelTypes.ActivityRuleset_ResourceRole:
                    R = new Rel_ActivityRuleset_ResourceRole();
                    break;

                case RelTypes.ResourceRoleViewFolders:
                    R = new Rel_ResourceRoleViewFolders();
                    break;

                case RelTypes.Project_ResourceRole:
                    R = new Rel_Project_ResourceRole();
                    break;

                case RelTypes.ResourceAssignment_WorldAttribute:
                    R = new Rel_ResourceAssignment_WorldAttribute();
                    break;

                case RelTypes.ActivityInstance_ResourceRole:
                    R = new Rel_ActivityInstance_ResourceRole();
                    break;

                case RelTypes.ActivityInstance_BookingEvent:
                    R = new Rel_ActivityInstance_BookingEvent();
                    break;

                    case RelTypes.PayloadReceipt_UserDrivenEvent:
                    R = new Rel_PayloadReceipt_UserDrivenEvent();
                    break;

                case RelTypes.PayloadReceipt_PayloadReceipt:
                    R = new Rel_PayloadReceipt_PayloadReceipt();
                    break;

                case RelTypes.PivotTree_UserDrivenEvent:
                    R = new Rel_PivotTree_UserDrivenEvent();
                    break;

                case RelTypes.ActivityRuleset_UserQualificationType:
                    R = new Rel_ActivityRuleset_UserQualificationType();
                    break;

                    case RelTypes.ActivityRuleset_UserDrivenEvent:
                    R = new Rel_ActivityRuleset_UserDrivenEvent();
                    break;

                case RelTypes.LinkNode_LinkNode:
                    R = new Rel_LinkNode_LinkNode();
                    break;

                case RelTypes.LinkNode_SavedScope:
                    R = new Rel_LinkNode_SavedScope();
                    break;

                case RelTypes.NetworkMap_LinkNode:
                    R = new Rel_NetworkMap_LinkNode();
                    break;

                case RelTypes.Project_NetworkMap:
                    R = new Rel_Project_NetworkMap();
                    break;

                case RelTypes.NetworkMapViewFolders:
                    R = new Rel_NetworkMapViewFolders();
                    break;
                
                
                
                    case RelTypes.AttributeSet_Attribute:
                    R = new Rel_AttributeSet_Attribute();
                    break;

                case RelTypes.Project_AttributeSet:
                    R = new Rel_Project_AttributeSet();
                    break;

                case RelTypes.SetHeader_AttributeSet:
                    R = new Rel_SetHeader_AttributeSet();
                    break;

                case RelTypes.Attribute_ShadowOf:
                    R = new Rel_Attribute_ShadowOf();
                    break;

                case RelTypes.AttributeViewFolders:
                    R = new Rel_AttributeViewFolders();
                    break;
                
                
                
                
                case RelTypes.RulesetFolder_LogoBlobFile:
                    R = new Rel_RulesetFolder_LogoBlobFile();
                    break;

                case RelTypes.LinkNode_ActivityInstance:
                    R = new Rel_LinkNode_ActivityInstance();
                    break;

            // Any RelTypes value without a case ends up here, including an int cast to RelTypes
            // that names no member; for such a value, ToString puts the bare number in the
            // message.
            default:
                    throw new InvalidOperationException("Unable to return a new Rel. Invalid type. " + type.ToString());
            }
            // R is never null at this point, because each case assigned it and the default branch
            // threw.
            return R;
        }
    }
}
