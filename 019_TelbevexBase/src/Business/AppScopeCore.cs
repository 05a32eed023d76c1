using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;

namespace Telbevex.Base.Business;

using static TelbevexConstants;

/// <summary>
/// Per-user, per-project state shared by every client: that user's role, the project-team assignment,
/// activity-state scoping and the current activity-tree filter.
///
/// <para>
/// A client constructed with a <see cref="Rel_Parent_User"/> and a <see cref="ClientAssetProjectTeamUser"/>
/// resolves the role with <c>GetRole()</c>.
/// </para>
///
/// <para>
/// A client constructed with <see cref="AppScopeCore(TelbevexRoles)"/> has no project, so the role comes from its
/// login. Subclasses then set the <c>*AE</c> properties.
/// </para>
/// </summary>
public class AppScopeCore
{
    /// <summary>
    /// The role for a client constructed without a <see cref="Rel_Parent_User"/>.
    /// </summary>
    private readonly TelbevexRoles _roleFromWire;

    /// <summary>
    /// Both stay null on a client built from the role alone, so code reading them must cope with
    /// null there.
    /// </summary>
    public ClientAssetProjectTeamUser captu { get; protected set; }
    public ClientAssetProject         cap    { get; protected set; }
    public Rel_Parent_User parent_user { get; protected set; }

    /// <summary>
    /// The role, whatever path the client came in by.
    /// </summary>
    public TelbevexRoles role => parent_user != null ? parent_user.GetRole() : _roleFromWire;

    public Team    teamTelbevex => captu?.team;
    public Project projTelbevex => cap?.project;

    /// <summary>AE feature configuration (project config), used for activity-state scoping.</summary>
    public Project projAE { get; protected set; }

    /// <summary>
    /// A client with no project has neither, so both are set by the subclass.
    /// </summary>
    public Team teamAE { get; protected set; }
    public User CurrentUserAE { get; protected set; }

    private bool? _browseMine;
    /// <summary>
    /// Whether a team user's activities are read from their own user (<c>limitToUserAE_id</c>) or from the team.
    /// Until set, the role's default from <see cref="BrowseScopeRules.DefaultBrowseMine"/> applies.
    /// </summary>
    public bool BrowseMine
    {
        // Reading before any set follows the current role's default; once set, the stored value
        // holds even if the role changes.
        get => _browseMine ?? BrowseScopeRules.DefaultBrowseMine(role);
        set => _browseMine = value;
    }

    // Role-derived permission properties, set once at construction.
    public bool AllowRunMaintenance       { get; private set; }
    public bool AllowShowingActivitiesOption { get; private set; }
    public bool AllowEditReports          { get; private set; }
    public bool AllowSetDueDate           { get; private set; }
    public bool AllowRaiseActivity        { get; private set; }

    /// <summary>Raising needs the permission and either project or team access.</summary>
    public bool CanRaiseActivity =>
        AllowRaiseActivity && (HasProjectAccess(role) || HasTeamAccess(role));

    /// <summary>
    /// Project-context client — built from a login and its response, so it has the role, the project and
    /// the captu.
    /// </summary>
    public AppScopeCore(Rel_Parent_User parent_user, ClientAssetProjectTeamUser captu)
    {
        this.parent_user = parent_user;
        this.captu       = captu;
        // captu must not be null here, since its client, asset and project are read at once to
        // build cap.
        cap              = new ClientAssetProject(captu.client, captu.asset, captu.project);
        // Uses the role property, which resolves through parent_user set just above; the order of
        // assignments matters.
        ApplyRolePermissions(role);
    }

    /// <summary>
    /// A client with no project, built from the role it logged in as. Permissions are a function of the
    /// role; what is read from the project — the grouped states, the filter — waits until the
    /// <c>*AE</c> properties are set.
    /// </summary>
    protected AppScopeCore(TelbevexRoles roleFromWire)
    {
        _roleFromWire = roleFromWire;
        ApplyRolePermissions(roleFromWire);
    }

    private void ApplyRolePermissions(TelbevexRoles role)
    {
        // These roles get report editing and due dates on top of what the switch below grants.
        if (role is TelbevexRoles.PCA or TelbevexRoles.PC or TelbevexRoles.TLA or TelbevexRoles.PE)
        {
            AllowEditReports = true;
            AllowSetDueDate  = true;
        }

        switch (role)
        {
            case TelbevexRoles.PCA:
                AllowRunMaintenance          = true;
                AllowShowingActivitiesOption = true;
                break;
            case TelbevexRoles.PC:
            case TelbevexRoles.TL:
            case TelbevexRoles.TM:
            case TelbevexRoles.TLA:
            case TelbevexRoles.PE:
            case TelbevexRoles.PV:
            case TelbevexRoles.TV:
                AllowShowingActivitiesOption = true;
                break;
        }

        // Every role except None, PV and TV may raise; CanRaiseActivity still requires project or
        // team access on top.
        AllowRaiseActivity = role is not (TelbevexRoles.None or TelbevexRoles.PV or TelbevexRoles.TV);
    }

    // ---- Activity-state scoping properties / methods ----

    public List<ActivityStateForAppScope> GroupedActivityStates => _GroupedActivityStates;

    private List<ActivityStateForAppScope> _GroupedActivityStates;

    public void ResetGroupedActivityStates()
    {
        // Cached once; later changes to projAE or teamAE are not seen until this is called again.
        _GroupedActivityStates = GetGroupedActivityStates();
    }

    protected virtual List<ActivityStateForAppScope> GetGroupedActivityStates()
        => GetGroupedStatesForRole(role, projAE, teamAE, projTelbevex);

    /// <summary>
    /// The states a role sees, from the scopings the project defines for that role. A role with neither
    /// project nor team access gets the project scope only when asked for it, and nothing otherwise.
    /// </summary>
    public static List<ActivityStateForAppScope> GetGroupedStatesForRole(
        TelbevexRoles role, Project projAE, Team teamAE, Project projTelbevex,
        bool projectScopeFallbackForNoAccess = false)
    {
        if (HasProjectAccess(role))
            return ActivityStateForAppScope.GetStates_PC_AE(projAE, includeDeletedByDefault: role == TelbevexRoles.PCA);

        if (HasTeamAccess(role))
        {
            // TM gets its own team scoping; every other team-access role goes through the TL
            // scoping.
            if (role == TelbevexRoles.TM)
                return ActivityStateForAppScope.GetStates_TM_AE(teamAE);

            return ActivityStateForAppScope.GetStates_TL_AE(
                teamAE, projTelbevex ?? new Project(), false);
        }

        // Null is a real result: a role with no access gets no states unless the caller asks for
        // the project fallback.
        return projectScopeFallbackForNoAccess
            ? ActivityStateForAppScope.GetStates_PC_AE(projAE, false)
            : null;
    }

    /// <summary>
    /// Numeric state values that are visible (i.e. "on") by default, excluding the Deleted scope.
    /// Used to populate the current pivot-tree filter.
    /// </summary>
    public List<int> GetDefaultVisibleStates_ExcludingDeleted()
    {
        List<int> ret = new List<int>();

        // Computed fresh each time rather than from the cached list. A role with neither project
        // nor team access has null states, so nothing is visible.
        foreach (ActivityStateForAppScope ass in GetGroupedActivityStates() ?? new List<ActivityStateForAppScope>())
        {
            // Status toggle "default on" concept comes from the scope's isDefaultVisible property.
            // Deleted scope is default off, so it's excluded naturally.
            if (ass.isDefaultVisible)
            {
                ret.AddRange(ass.included_states);
            }
        }

        return ret;
    }

    /// <summary>Returns the scope that contains the given state.</summary>
    public ActivityStateForAppScope GetActivityStateForAppScope(ActivityInstance.State state)
        => GroupedActivityStates.GetScopeForState(state);

    public PivotTreeFilter CurrentPivotTreeFilter { get; set; }

    public void ResetFilter()
    {
        // The new filter reads states directly, so it does not depend on the cache refreshed next.
        CurrentPivotTreeFilter = GetNewPivotTreeFilter();
        ResetGroupedActivityStates();
    }

    public PivotTreeFilter GetNewPivotTreeFilter()
    {
        var ptf = new PivotTreeFilter();
        ptf.Category = PivotTreeFilter.Categories.All;

        if (HasProjectAccess(role))
        {
            // Falls back to the project behind captu when projAE is unset; on a client with no
            // project both are null and this throws.
            ptf.Proj_or_Team_AE_id = projAE?.id ?? cap.project.id;
        }
        else if (HasTeamAccess(role))
        {
            // teamAE must be set for team-access roles, otherwise this throws; teamTelbevex is
            // null on a client with no project, and then no Telbevex team limit is set.
            ptf.limitToTeamAE_id   = teamAE.id;
            if (teamTelbevex != null) ptf.limitToTeamTelbevex_id  = teamTelbevex.id;
            ptf.Proj_or_Team_AE_id = teamAE.id;
            // With no current user this limits to user id 0 rather than leaving the filter open.
            if (BrowseMine) ptf.limitToUserAE_id = CurrentUserAE?.id ?? 0;
        }

        ptf.VisibleActivityStates = GetDefaultVisibleStates_ExcludingDeleted();
        return ptf;
    }
}
