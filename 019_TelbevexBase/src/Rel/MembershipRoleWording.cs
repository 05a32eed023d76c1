using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Rel;

/// <summary>
/// One row of the wording that describes what a role on a team or a project lets a person do.
/// </summary>
public sealed record MembershipRoleWording(Rel_Parent_User.enRole Role, string Name, string Meaning);

/// <summary>
/// The names and meanings for the roles a user can hold on a team or a project, shared where the
/// list is bound and where a test reads it.
/// </summary>
public static class MembershipRoleWords
{
    /// <summary>The roles a team offers, least access first; the order a user is shown the choice.</summary>
    private static readonly Rel_Parent_User.enRole[] Order =
    {
        Rel_Parent_User.enRole.ViewOnly,
        Rel_Parent_User.enRole.Edit,
        Rel_Parent_User.enRole.EditAndApprove,
        Rel_Parent_User.enRole.EditAndApproveAndConfigure,
    };

    /// <summary>The wording for a team's roles.</summary>
    public static IReadOnlyList<MembershipRoleWording> Team { get; } = Build(Objects.ObjTypes.Team);

    /// <summary>The wording for a project's roles.</summary>
    public static IReadOnlyList<MembershipRoleWording> Project { get; } = Build(Objects.ObjTypes.Project);

    /// <summary>The wording for a project when <paramref name="project"/> is true; a team is the default.</summary>
    public static IReadOnlyList<MembershipRoleWording> For(bool project) => project ? Project : Team;

    /// <summary>The name a host would show for a role, or empty for a role the wording does not cover.</summary>
    public static string Name(Rel_Parent_User.enRole role, bool project) =>
        For(project).FirstOrDefault(w => w.Role == role)?.Name ?? "";

    /// <summary>What a role lets a person do on a host, phrased for that host.</summary>
    public static string Meaning(Rel_Parent_User.enRole role, bool project) =>
        For(project).FirstOrDefault(w => w.Role == role)?.Meaning ?? "";

    /// <summary>
    /// Every host gets all four roles in Order, so the lists line up index by index.
    /// </summary>
    private static IReadOnlyList<MembershipRoleWording> Build(Objects.ObjTypes parent) =>
        Order.Select(r => new MembershipRoleWording(r, Rel_Parent_User.GetRoleDesc(Rel_Parent_User.GetRole(r, parent)), MeaningOf(r, parent == Objects.ObjTypes.Project))).ToArray();

    /// <summary>
    /// Anything outside the four listed roles gets empty wording, which is why Name and Meaning can
    /// also return empty.
    /// </summary>
    private static string MeaningOf(Rel_Parent_User.enRole role, bool project) => role switch
    {
        // The cases the wording actually covers.
        Rel_Parent_User.enRole.ViewOnly => project ? "Sees the project’s work. Changes nothing." : "Sees the team’s work. Changes nothing.",
        Rel_Parent_User.enRole.Edit => "Does the work and signs it off.",
        Rel_Parent_User.enRole.EditAndApprove => project ? "Also approves or rejects work across the project." : "Also approves or rejects the team’s work.",
        Rel_Parent_User.enRole.EditAndApproveAndConfigure => project ? "Also sets up the project and its people." : "Also sets up the team and its members.",
        _ => "",
    };
}
