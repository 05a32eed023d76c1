using System;
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// The relationship between a User and a parent object (Root, Project or Team).
    /// This class is designed to provide functions for deriving important data from that
    /// relationship - like roles and initials. Role information is held directly in the
    /// relationship (rtC), and the membership status in rtB.
    /// </summary>
    /// 
    public abstract class Rel_Parent_User : Rel
    {
        /// <summary>
        /// For supporting decision making about whether or not to send out emails,
        /// and for limited edit testing of project/team membership objects when a team leader
        /// doesn't have access to the full Project object.
        /// </summary>
        public UserAccessEvent LatestUserAccessEvent {get;set;}

        /// <summary>
        /// For this app objects, the roles mean the same thing, but the different initials.
        /// i.e. EXAMPLE: Project Editor = PE, Team Member = TM.
        /// </summary>
        public enum enRole
        {
            /// <summary>
            /// Single-bit values, but each membership holds one role; a combined value in rtC
            /// matches no case and acts as an unknown role.
            /// </summary>
            None = 0,
            EditAndApprove = 0x1,
            Edit = 0x2,
            EditAndApproveAndConfigure = 0x4,
            ViewOnly = 0x8
        }

        /// <summary>
        /// Shared naming for roles from either parent; unknown roles give "XX", as the instance
        /// methods do.
        /// </summary>
        public static string GetRoleDesc(TelbevexRoles role)
        {
            switch (role)
            {
                case TelbevexRoles.PE:
                    return "Project Editor";
                case TelbevexRoles.PC:
                    return "Project Controller";
                case TelbevexRoles.PCA:
                    return "Project Administrator";
                case TelbevexRoles.PV:
                    return "Project Viewer";
                case TelbevexRoles.TM:
                    return "Team Member";
                case TelbevexRoles.TL:
                    return "Team Leader";
                case  TelbevexRoles.TLA:
                    return "Team Administrator";
                case TelbevexRoles.TV:
                    return "Team Viewer";
                default:
                    return "XX";
            }
        }


        /// <summary>
        /// NoStatus is -1, so it has every bit set; test it with equality, never as a flag, or it
        /// appears to contain every status.
        /// </summary>
        [Flags]
        public enum enStatus
        {
            NoStatus = -1,
            New = 0x0,
            Approved = 0x01,
            Denied = 0x02, // can still apply
            DeniedAndBlocked = 0x04,
            RequestPending = 0x8
        }

        /// <summary>
        /// Typed view of the base integer rtB holding membership status.
        /// </summary>
        public virtual enStatus rtB
        {
            get { return (enStatus) base.rtB; }
            set { base.rtB = (int) value; }
        }

        /// <summary>
        /// Typed view of the base integer rtC holding the role.
        /// </summary>
        public virtual enRole rtC
        {
            get { return (enRole) base.rtC; }
            set { base.rtC = (int) value; }
        }

        /// <summary>
        /// Null for any parent other than Root, Project or Team, so callers must handle a missing
        /// type.
        /// </summary>
        public static RelTypes? GetRelTypeForParent(ObjTypes parent_a)
        {
            switch (parent_a)
            {
                case ObjTypes.Root:
                    return RelTypes.Root_User;
                case ObjTypes.Project:
                    return RelTypes.Project_User;
                case ObjTypes.Team:
                    return RelTypes.Team_User;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 
        /// The TelbevexRoles (combined with the parent type) allows calling code
        /// to get a unique role no matter what the relationship to the parent. It means only one 
        /// roles has to be checked in the current session - though will still need to be checked
        /// later if the user applies for a role and the session needs to be restarted. 
        /// 
        /// </summary>
        /// <param name="relRole"></param>
        /// <param name="parentType"></param>
        /// <returns></returns>
        public static TelbevexRoles GetRole(enRole relRole, ObjTypes parentType)
        {
            // Only Project and Team parents have roles; any other parent, or the role None, gives
            // TelbevexRoles.None.
            if (parentType == ObjTypes.Project)
            {
                switch (relRole)
                {
                    case enRole.Edit:
                        return TelbevexRoles.PE;
                    case enRole.EditAndApprove:
                        return TelbevexRoles.PC;
                    case enRole.EditAndApproveAndConfigure:
                        return TelbevexRoles.PCA;
                    case enRole.ViewOnly:
                        return TelbevexRoles.PV;
                    default:
                        break;
                }
                
            }
            else if (parentType == ObjTypes.Team)
            {
                switch (relRole)
                {
                    case enRole.Edit:
                        return TelbevexRoles.TM;
                    case enRole.EditAndApprove:
                        return TelbevexRoles.TL;
                    case enRole.EditAndApproveAndConfigure:
                        return TelbevexRoles.TLA;
                    case enRole.ViewOnly:
                        return TelbevexRoles.TV;
                    default:
                        break;
                }
            }
            return TelbevexRoles.None;
        }



        public abstract enRole GetDerivedRole();

        public abstract string GetInitials();

        /// <summary>
        /// A positive team id makes this a team membership and the project id is ignored; otherwise
        /// it is a project membership. E.g. team 12, project 5 gives idP 12; team 0, project 5
        /// gives idP 5.
        /// </summary>
        public static Rel_Parent_User ForMembership(int relId, int projectId, int teamTelbevexId, int userTelbevexId, enStatus status, enRole role)
        {
            Rel_Parent_User retVal;
            if (teamTelbevexId > 0)
            {
                retVal = new Rel_Team_User();
            }
            else
            {
                retVal = new Rel_Project_User();
            }
            retVal.id = relId;
            retVal.idP = teamTelbevexId > 0 ? teamTelbevexId : projectId;
            retVal.idC = userTelbevexId;
            retVal.rtB = status;
            retVal.rtC = role;
            return retVal;
        }

        public abstract TelbevexRoles GetRole();

        public abstract string GetRoleDesc();

        public abstract string GetRoleLongDesc();

        public abstract string GetStatusLongDesc();
    }

}
