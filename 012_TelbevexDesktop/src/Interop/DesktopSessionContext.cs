/*
 * Adapts the desktop app's static state from App and GeneralContext to the ISessionContext
 * interface. Each property reads that state at the moment it is accessed. Members that go through
 * the current scope container tolerate its absence by returning null, an empty string, a completed
 * task or a new empty list. IsOffline is always false here.
 */
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop
{
    internal sealed class DesktopSessionContext : ISessionContext
    {
        public TelbevexRoles CurrentRole => App.CurrentRole;
        public Team TeamAE => App.CurrentScopeContainer?.teamAE;
        public int TeamAEId => GeneralContext.teamAE_id;
        public Obj ProjOrTeamAE => App.Proj_or_TeamAE();
        public User UserAE => GeneralContext.userAE;
        public User UserTelbevex => GeneralContext.userTelbevex;
        public Project Project => GeneralContext.proj;
        public Project ProjectAE => App.CurrentScopeContainer?.projAE;
        public Client Client => GeneralContext.client;
        public bool SupportsDadOperations => GeneralContext.SupportsDadOperations;
        public bool IsOffline => false;
        public string WorldSourceLabel => GeneralContext.WorldSourceLabel;
        public string WorldObjectNoun => GeneralContext.WorldObjectNoun;
        public string WorldObjectNounLower => GeneralContext.WorldObjectNounLower;

        public Telbevex.Base.ActivityStateForAppScope GetActivityStateForAppScope(
            Telbevex.Base.Objects.ActivityInstance.State state)
            => App.CurrentScopeContainer?.GetActivityStateForAppScope(state);

        /// <summary>
        /// Returns an empty string when there is no scope container or it returns null.
        /// </summary>
        public string UsernameForId(int userTelbevexId)
            => App.CurrentScopeContainer?.UsernameForId(userTelbevexId) ?? string.Empty;

        /// <summary>
        /// Returns an already completed task when there is no scope container, so awaiting it is
        /// always valid.
        /// </summary>
        public System.Threading.Tasks.Task LoadUserAndTeamNames(System.Collections.Generic.List<int> userTelbevexIds)
            => App.CurrentScopeContainer?.LoadUserAndTeamNames(userTelbevexIds) ?? System.Threading.Tasks.Task.CompletedTask;

        public System.Collections.Generic.IReadOnlyList<Telbevex.Base.External.XObj> CachedLayers
            => App.CurrentScopeContainer?.CachedLayers ?? new System.Collections.Generic.List<Telbevex.Base.External.XObj>();
    }
}
