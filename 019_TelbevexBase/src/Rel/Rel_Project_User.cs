/*
 * Project membership relationship in which rtC holds the user's enRole and rtB the membership
 * enStatus, both typed by Rel_Parent_User. GetDerivedRole returns rtC unchanged, and the role
 * queries turn it into initials, a TelbevexRoles value, or a short or long description, while
 * GetStatusLongDesc works from rtB. Unnamed values fall back to "XX" for initials and short names,
 * TelbevexRoles.None for the role, and an empty string for the long texts.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Project_User Class<br/>
    /// </summary>
    ///
    public class Rel_Project_User : Rel_Parent_User
    {
        public override RelTypes rtA { get { return RelTypes.Project_User; } }

        public override enRole GetDerivedRole()
        {
            return rtC;
        }

        /// <summary>
        /// Reads rtC directly, which gives the same value as GetDerivedRole here.
        /// EditAndApproveAndConfigure gives "PA" although GetRole maps it to PCA, and a combined
        /// value such as 0xA (Edit plus ViewOnly) matches no case and gives "XX".
        /// </summary>
        public override string GetInitials()
        {
            switch (rtC)
            {
                case enRole.Edit:
                    return "PE";
                case enRole.EditAndApprove:
                    return "PC";
                case enRole.EditAndApproveAndConfigure:
                    return "PA";
                case enRole.ViewOnly:
                    return "PV";
                default:
                    break;
            }
            return "XX";
        }

        /// <summary>
        /// Maps to the global role set; None or an unknown value gives TelbevexRoles.None.
        /// </summary>
        public override TelbevexRoles GetRole()
        {
            enRole role = GetDerivedRole();
            // Same mapping as the static GetRole(relRole, ObjTypes.Project) in Rel_Parent_User, so
            // both paths agree for a project membership.
            switch (role) 
            {
                case enRole.Edit:
                    return TelbevexRoles.PE;
                case enRole.EditAndApprove:
                    return TelbevexRoles.PC;
                case enRole.EditAndApproveAndConfigure:
                    return TelbevexRoles.PCA;
                case enRole.ViewOnly:
                    return TelbevexRoles.PV;
            }
            return TelbevexRoles.None;
        }

        /// <summary>
        /// Short names kept in step with the static GetRoleDesc(TelbevexRoles) in the base class.
        /// </summary>
        public override string GetRoleDesc()
        {
            enRole role = GetDerivedRole();
            switch (role)
            {
                case enRole.Edit:
                    return "Project Editor";
                case enRole.EditAndApprove:
                    return "Project Controller";
                case enRole.EditAndApproveAndConfigure:
                    return "Project Administrator";
                case enRole.ViewOnly:
                    return "Project Viewer";
            }
            return "XX";
        }

        /// <summary>
        /// Each text builds on the one below it: Editor completes activities, Controller adds
        /// approving, and Administrator adds configuring. Unlike the short forms, None has its own
        /// text here.
        /// </summary>
        public override string GetRoleLongDesc()
        {
            switch (GetDerivedRole())
            {
                case enRole.None:
                    return "No access to the project.";
                case enRole.Edit:
                    return "For completing and submitting project activities.";
                case enRole.EditAndApprove:
                    return "Project Editor + ability to approve/reject project activities.";
                case enRole.EditAndApproveAndConfigure:
                    return "Project Controller + ability to fully administer/configure the project.";
                case enRole.ViewOnly:
                    return "For viewing and reporting on project activities.";
            }
            return "";
        }

        /// <summary>
        /// Reads rtB as enStatus. NoStatus (-1) is the only negative value with text, and because
        /// enStatus is a flags enum, a combined value such as Approved plus RequestPending (9)
        /// matches no case and gives an empty string.
        /// </summary>
        public override string GetStatusLongDesc()
        {
            switch (rtB)
            {
                    case enStatus.NoStatus:
                    return "Existing account requiring attention.";
                // New is 0, so a membership whose rtB was never set reports this text.
                case enStatus.New:
                    return "New account requiring attention.";
                case enStatus.Approved:
                    return "Account has been approved for this project.";
                case enStatus.Denied:
                    return "Account has been denied access to this project but can request access again.";
                case enStatus.DeniedAndBlocked:
                    return "Account has been denied access to this project and is blocked from requesting access again.";
                case enStatus.RequestPending:
                    return "Account has requested access to this project and is awaiting a response.";
            }
            return "";
        }

        public Rel_Project_User() : base()
        {
        }

    }
}
