/*
 * Team membership relationship that mirrors the project class: rtC holds the user's enRole and rtB
 * the membership enStatus, both typed by Rel_Parent_User, and GetDerivedRole returns rtC
 * unchanged. Every role query goes through GetDerivedRole and maps it to team initials, a
 * TelbevexRoles value, or a short or long description, while status text comes from rtB. Unnamed
 * values give "XX" for initials and short names, TelbevexRoles.None for the role, and an empty
 * string for the long texts.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Team_User Class<br/>
    /// </summary>
    ///
    public class Rel_Team_User : Rel_Parent_User
    {
        public override RelTypes rtA { get { return RelTypes.Team_User; } }

        public override enRole GetDerivedRole()
        {
            return rtC;
        }

        /// <summary>
        /// Here the initials equal the TelbevexRoles names, including "TLA" for
        /// EditAndApproveAndConfigure; a combined value such as 0x3 (EditAndApprove plus Edit)
        /// matches no case and gives "XX".
        /// </summary>
        public override string GetInitials()
        {
            switch (GetDerivedRole())
            {
                case enRole.Edit:
                    return "TM";
                case enRole.EditAndApprove:
                    return "TL";
                case enRole.EditAndApproveAndConfigure:
                    return "TLA";
                case enRole.ViewOnly:
                    return "TV";
                default:
                    break;
            }
            return "XX";
        }

        /// <summary>
        /// Unknown or None role maps to TelbevexRoles.None.
        /// </summary>
        public override TelbevexRoles GetRole()
        {
            enRole role = GetDerivedRole();
            // Same mapping as the static GetRole(relRole, ObjTypes.Team) in Rel_Parent_User.
            switch (role)
            {
                case enRole.Edit:
                    return TelbevexRoles.TM;
                case enRole.EditAndApprove:
                    return TelbevexRoles.TL;
                case enRole.EditAndApproveAndConfigure:
                    return TelbevexRoles.TLA;
                case enRole.ViewOnly:
                    return TelbevexRoles.TV;
            }
            return TelbevexRoles.None;
        }

        /// <summary>
        /// Names match the team entries in the static GetRoleDesc(TelbevexRoles).
        /// </summary>
        public override string GetRoleDesc()
        {
            enRole role = GetDerivedRole();
            switch (role)
            {
                case enRole.Edit:
                    return "Team Member";
                case enRole.EditAndApprove:
                    return "Team Leader";
                case enRole.EditAndApproveAndConfigure:
                    return "Team Administrator";
                case enRole.ViewOnly:
                    return "Team Viewer";
            }
            return "XX";
        }

        /// <summary>
        /// Each text extends the next one down the switch: Member extends Viewer, Leader extends
        /// Member, and Administrator extends Leader. None has no case here and gives an empty
        /// string, whereas the project class describes it.
        /// </summary>
        public override string GetRoleLongDesc()
        {
            switch (GetDerivedRole())
            {
                case enRole.Edit:
                    return "Team Viewer + ability to complete/submit activities.";
                case enRole.EditAndApprove:
                    return "Team Member + ability to approve/reject activities.";
                case enRole.EditAndApproveAndConfigure:
                    return "Team Leader + ability to fully administer/configure the team.";
                case enRole.ViewOnly:
                    return "For viewing and reporting on team activities.";
            }
            return "";
        }

        public override string GetStatusLongDesc()
        {
            // Same status cases as the project class with team wording; a combined flag value such
            // as Denied plus RequestPending (10) matches no case and gives an empty string.
            switch (rtB)
            {
                    case enStatus.NoStatus:
                    return "Existing account requiring attention.";
                // New is 0, the value a fresh relationship carries, so new team memberships get
                // this text.
                case enStatus.New:
                    return "New account requiring attention.";
                case enStatus.Approved:
                    return "Account has been approved for this team.";
                case enStatus.Denied:
                    return "Account has been denied access to this team but can request access again.";
                case enStatus.DeniedAndBlocked:
                    return "Account has been denied access to this team and is blocked from requesting access again.";
                case enStatus.RequestPending:
                    return "Account has requested access to this team and is awaiting a response.";
            }
            return "";
        }

        public Rel_Team_User() : base()
        {
        }
    }
}
