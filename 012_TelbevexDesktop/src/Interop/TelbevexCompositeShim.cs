using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

namespace Telbevex.Desktop.Interop;

/// <summary>
/// Bridges the relocated project-selection projection rows to the legacy desktop-side
/// <see cref="ClientAssetProjectTeamUser"/> composites, so the still-legacy desktop callers
/// keep compiling unchanged.
/// </summary>
public static class TelbevexCompositeShim
{
    /// <summary>
    /// Builds the legacy <see cref="List{ClientAssetProjectTeamUser}"/> from the relocated
    /// <see cref="ProjectSelectionRow"/> projection.
    /// A row with no team yields the synthetic "Project Control" placeholder + a
    /// <see cref="Rel_Project_User"/>; a row with a team yields the real <see cref="Obj"/> team + a
    /// <see cref="Rel_Team_User"/>. Either relation carries the parent user rel id, team status,
    /// team role and pending access requests.
    /// </summary>
    /// <param name="rows">Projection rows from a relocated picker-build query.</param>
    public static List<ClientAssetProjectTeamUser> ToLegacyProjectSelection(IReadOnlyList<ProjectSelectionRow> rows)
    {
        var captus = new List<ClientAssetProjectTeamUser>();

        // A null input gives an empty list rather than an exception.
        if (rows is null)
            return captus;

        // The output has the same order and length as the input, with one composite per row.
        foreach (var r in rows)
            captus.Add(BuildProjectSelectionCaptu(r.Client, r.Asset, r.Project, r.Team, r.ParentUserRelId, r.TeamStatus, r.TeamRole, r.PendingAccessRequests));

        return captus;
    }

    static ClientAssetProjectTeamUser BuildProjectSelectionCaptu(Obj client, Obj asset, Obj project, Obj team, int parentUserRelId, int teamStatus, int teamRole, int pendingAccessRequests)
    {
        var captu = new ClientAssetProjectTeamUser
        {
            o1 = client,
            o2 = asset,
            o3 = project,
            o4 = team ?? new Obj { id = -1, A = ObjTypes.Team, D = "Project Control" },         // synthetic "Project Control" placeholder
            rel4 = team is null ? new Rel_Project_User() : new Rel_Team_User()
        };

        // The relation id is the parent user relation id, not the team id.
        captu.rel4.id = parentUserRelId;

        captu.rel4.rtB = teamStatus;
        captu.rel4.rtC = teamRole;
        // Seq is reused here to hold the pending access request count.
        captu.rel4.Seq = pendingAccessRequests;

        return captu;
    }
}
