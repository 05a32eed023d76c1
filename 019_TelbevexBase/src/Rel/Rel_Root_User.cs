/*
 * Root-level user relationship that carries no role. GetDerivedRole returns None whatever rtC
 * holds, GetRole returns TelbevexRoles.None, and every text method returns an empty string, so
 * callers get blanks rather than the "XX" fallback used by the project and team classes.
 */
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_Root_User Class<br/>
    /// </summary>
    ///
    public class Rel_Root_User : Rel_Parent_User
    {
        public override RelTypes rtA { get { return RelTypes.Root_User; } }

        public override enRole GetDerivedRole()
        {
            return enRole.None;
        }

        public override string GetInitials()
        {
            return "";
        }

        public override TelbevexRoles GetRole()
        {
            return TelbevexConstants.TelbevexRoles.None;
        }

        public override string GetRoleDesc()
        {
            return "";
        }

        public override string GetRoleLongDesc()
        {
            return "";
        }

        public override string GetStatusLongDesc()
        {
            return "";
        }
    }
}
