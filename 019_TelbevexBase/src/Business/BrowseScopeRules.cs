namespace Telbevex.Base.Business;

using static TelbevexConstants;

/// <summary>
/// Whether a team user's activities are read from their own user or from the whole team.
///
/// <para>
/// A TM opens on their own activities; everyone else opens on the whole team. Any role with team access
/// may change it (<see cref="CanToggle"/>).
/// </para>
/// </summary>
public static class BrowseScopeRules
{
    public const string MineCaption = "Assigned To Me";
    public const string TeamCaption = "Entire Team";

    /// <summary>A TM works through their own queue; everyone else opens on the whole team.</summary>
    public static bool DefaultBrowseMine(TelbevexRoles role) => role == TelbevexRoles.TM;

    /// <summary>
    /// Who may change the scope: any role with team access.
    /// </summary>
    public static bool CanToggle(TelbevexRoles role) => HasTeamAccess(role);
}
