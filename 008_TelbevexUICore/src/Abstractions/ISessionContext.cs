/*
 * Exposes the current session as read-only members: role, team, users, projects, client, offline
 * state and the wording used for world objects. Users and projects each appear in both an AE form
 * and a Telbevex form. The session also maps activity states to an app scope, resolves user names
 * by id and holds cached layers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// The current user's session: role, team, users, project and client.
    /// </summary>
    public interface ISessionContext
    {
        TelbevexConstants.TelbevexRoles CurrentRole { get; }

        Team TeamAE { get; }

        int TeamAEId { get; }

        Obj ProjOrTeamAE { get; }

        User UserAE { get; }

        User UserTelbevex { get; }

        Project Project { get; }

        Project ProjectAE { get; }

        Client Client { get; }

        bool SupportsDadOperations { get; }

        bool IsOffline { get; }

        string WorldSourceLabel { get; }

        string WorldObjectNoun { get; }

        string WorldObjectNounLower { get; }

        ActivityStateForAppScope GetActivityStateForAppScope(ActivityInstance.State state);

        string UsernameForId(int userTelbevexId);

        /// <summary>
        /// Takes Telbevex user ids, the same kind of id UsernameForId receives.
        /// </summary>
        Task LoadUserAndTeamNames(List<int> userTelbevexIds);

        IReadOnlyList<XObj> CachedLayers { get; }
    }
}
