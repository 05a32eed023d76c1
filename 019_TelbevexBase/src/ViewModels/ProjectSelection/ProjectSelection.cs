using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.ViewModels.ProjectSelection
{
    // The project-selection view models and rules: organisation grouping by
    // client id, the role chip, the project-state table, and the meta line.
    // Every renderer builds a ProjectSelectionModel from its own rows and asks
    // the model for views and actions.  Pure rules, unit-testable.

    /// <summary>One role voice: the button is mint, the sentence is warm.</summary>
    public sealed class ProjectSelectionTeam
    {
        public int TeamId { get; init; }
        public string Name { get; init; } = "";   // "Project Control" when TeamId == 0
        public Base.TelbevexConstants.TelbevexRoles Role { get; init; }
        public string RoleChip { get; init; } = "";        // mint: P / C / E / V / S
        public string RoleDescription { get; init; } = ""; // warm: the sentence
        public int PendingAccessRequests { get; init; }    // requests this team can act on
        public bool IsLastOpened { get; init; }            // the Enter default for its project

        public bool IsProjectControl => TeamId == 0;

        /// <summary>What a team choice presents itself as - name, then role.</summary>
        public string NameWithRole => Name + " (" + RoleDescription + ")";
    }

    /// <summary>One project card and everything its affordances need.</summary>
    public sealed class ProjectSelectionProject
    {
        public int ClientId { get; init; }
        public string ClientName { get; init; } = "";
        public int AssetId { get; init; }
        public string AssetName { get; init; } = "";
        public int ProjectId { get; init; }
        public string Name { get; init; } = "";
        public Base.Objects.Project.ProjectStates State { get; init; }
        /// <summary>
        /// Only the Visible flag decides whether the card is listed at all; Build counts only
        /// visible projects toward organisations and the all-organisations total.
        /// </summary>
        public bool IsVisible { get; init; }   // listed (the switcher hides the rest)
        /// <summary>
        /// Enabled governs openability: SwitchTeamChoices and TeamForLink both ignore a project
        /// whose IsEnabled is false, even when it is listed.
        /// </summary>
        public bool IsEnabled { get; init; }   // openable
        public bool IsDemo { get; init; }
        public bool IsLastOpened { get; init; }
        public IReadOnlyList<ProjectSelectionTeam> Teams { get; init; } = Array.Empty<ProjectSelectionTeam>();

        /// <summary>
        /// Build marks at most one team per project, so this yields either that team or null, which
        /// is the case for projects that were not last opened.
        /// </summary>
        public ProjectSelectionTeam? LastOpenedTeam =>
            Teams.FirstOrDefault(t => t.IsLastOpened);

        public int AccessRequestsTotal => Teams.Sum(t => t.PendingAccessRequests);

        /// <summary>Sapphire meta line ("You opened E1 here last time." / "2 access requests ..."), or empty.</summary>
        public string MetaText => ProjectSelectionRules.MetaText(LastOpenedTeam?.Name, AccessRequestsTotal);
    }

    /// <summary>
    /// The organisation switcher.  <see cref="ClientId"/> identifies the row
    /// (0 = "All organisations"); two organisations may share a name, so the
    /// id is the identity - never the name.
    /// </summary>
    public sealed record OrganisationEntry(int ClientId, string Name, int Count)
    {
        public bool IsAll => ClientId == 0;
    }

    /// <summary>
    /// What a switcher filter shows: the visible projects for the filter, how
    /// the switcher currently presents, and what pressing Enter would do.
    /// </summary>
    public sealed class ProjectSelectionView
    {
        public int ClientId { get; init; }
        public bool IsAll => ClientId == 0;
        public string Heading { get; init; } = "";          // the switcher row's name
        public string CountText { get; init; } = "";        // "n projects"
        public IReadOnlyList<ProjectSelectionProject> Projects { get; init; } = Array.Empty<ProjectSelectionProject>();
        public ProjectSelectionProject? FocusOnStart { get; init; }   // null: nothing preconceived

        /// <summary>The organisation line is chrome for the all-view only.</summary>
        public bool ShowOrganisationLine => IsAll;
    }

    /// <summary>
    /// The project-selection screen's state, decided once.  The renderers
    /// present exactly this; only how they do it differs.
    /// </summary>
    public sealed class ProjectSelectionModel
    {
        public IReadOnlyList<ProjectSelectionProject> Projects { get; init; } = Array.Empty<ProjectSelectionProject>();
        public IReadOnlyList<OrganisationEntry> Organisations { get; init; } = Array.Empty<OrganisationEntry>();
        public OrganisationEntry AllOrganisations { get; init; } = new(0, "All organisations", 0);
        public ProjectSelectionProject? LastOpened { get; init; }
        public int DefaultClientId { get; init; }

        /// <summary>
        /// Whether a switcher exists at all - more than one organisation.
        /// "All organisations" on its own switches nothing.
        /// </summary>
        public bool HasSwitcher => Organisations.Count > 1;

        public bool IsEmpty => Projects.Count == 0;

        /// <summary>
        /// What the switcher shows at a filter (0 = all).  Focus is the
        /// last-opened project when <paramref name="focusLastOpened"/> is set
        /// and it is shown, else the only enabled project, else nothing.
        /// </summary>
        public ProjectSelectionView View(int clientId, bool focusLastOpened = true)
        {
            var all = clientId == 0;

            var shown = Projects
                .Where(p => p.IsVisible && (all || p.ClientId == clientId))
                .ToList();

            // An unknown client id finds no organisation, so the heading becomes empty rather than
            // throwing.
            var heading = all
                ? AllOrganisations
                : Organisations.FirstOrDefault(o => o.ClientId == clientId);

            var enabled = shown.Where(p => p.IsEnabled).ToList();

            // The last-opened project wins only when it is shown under this filter; for example,
            // when it belongs to client 7 and the view is for client 3, focus falls back to a
            // single enabled project, or to none if there are zero or several.
            ProjectSelectionProject? focus =
                focusLastOpened && LastOpened != null && shown.Contains(LastOpened) ? LastOpened :
                enabled.Count == 1 ? enabled[0] :
                null;

            return new ProjectSelectionView
            {
                ClientId = clientId,
                Heading = heading?.Name ?? "",
                CountText = ProjectSelectionRules.CountText(shown.Count),
                Projects = shown,
                FocusOnStart = focus
            };
        }
    }

    /// <summary>
    /// The decisions the project-selection screens share, one place each.
    /// </summary>
    public static class ProjectSelectionRules
    {
        /// <summary>"All organisations", as the switcher names it.</summary>
        public const string AllOrganisationsLabel = "All organisations";

        public const string ProjectControlLabel = "Project Control";

        /// <summary>The note under the card grid.</summary>
        public const string PickPrompt = "Click a project to see its teams.";

        /// <summary>
        /// A project's state decides its IsVisible / IsEnabled / demo trio -
        /// one table for every renderer.
        /// </summary>
        public static (bool isVisible, bool isEnabled, bool isDemo) ForState(int state)
        {
            // The int is cast without validation; any value outside the listed cases falls to
            // default and the project is hidden and not openable.
            switch ((Base.Objects.Project.ProjectStates)state)
            {
                case Base.Objects.Project.ProjectStates.Active:
                    return (true, true, false);
                case Base.Objects.Project.ProjectStates.Demo:
                    return (true, true, true);
                case Base.Objects.Project.ProjectStates.UnderMaintenance:
                case Base.Objects.Project.ProjectStates.BehindOnPaymentsWarning:
                case Base.Objects.Project.ProjectStates.Inactive_LockedByActivityExchange:
                case Base.Objects.Project.ProjectStates.Inactive_CanBeReactivated:
                case Base.Objects.Project.ProjectStates.ReadOnly:
                    // These states are still listed so the user can see them, but they cannot be
                    // opened.
                    return (true, false, false);
                default:
                    return (false, false, false);
            }
        }

        /// <summary>
        /// A team's role: the Project Control entry and any other team each
        /// resolve the membership role against their own child type.
        /// </summary>
        public static Base.TelbevexConstants.TelbevexRoles RoleOf(int teamRole, int teamId) =>
            Base.Rel.Rel_Parent_User.GetRole(
                (Base.Rel.Rel_Parent_User.enRole)teamRole,
                teamId > 0
                    ? Base.Objects.ObjTypes.Team
                    : Base.Objects.ObjTypes.Project);

        /// <summary>The mint chip: P / C / E / V / S (GetRole stamps a 0 on the owner).</summary>
        public static string RoleChip(Base.TelbevexConstants.TelbevexRoles role) =>
            role.ToString().Replace("0", "");

        /// <summary>"1 project" / "n projects".</summary>
        public static string CountText(int n) => n == 1 ? "1 project" : n + " projects";

        /// <summary>
        /// The Sapphire meta line: where the user was last, and the access
        /// requests waiting for them - sentences, joined.  Empty when neither
        /// is worth a line.
        /// </summary>
        public static string MetaText(string? lastOpenedTeamName, int accessRequestsTotal)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(lastOpenedTeamName))
                parts.Add("You opened " + lastOpenedTeamName + " here last time.");
            if (accessRequestsTotal > 0)
                parts.Add(accessRequestsTotal == 1
                    ? "1 access request is waiting for you."
                    : accessRequestsTotal + " access requests are waiting for you.");
            // With no parts this joins to an empty string, which is how the card knows to show no
            // meta line.
            return string.Join(" ", parts);
        }

        /// <summary>
        /// The "Switch team" options for a project from the model: every
        /// membership team except the current one, in project order.  Empty
        /// when the project is not openable or there is nothing other to
        /// switch to.
        /// </summary>
        public static IReadOnlyList<ProjectSelectionTeam> SwitchTeamChoices(
            ProjectSelectionModel model, int projectId, int currentTeamId)
        {
            var p = model.Projects.FirstOrDefault(x => x.ProjectId == projectId && x.IsEnabled);
            // Fewer than two teams leaves nothing to switch to, so this returns empty even when
            // the only team differs from the current one.
            if (p == null || p.Teams.Count < 2) return Array.Empty<ProjectSelectionTeam>();

            // Negative team ids are clamped to 0 exactly as Build stores them, so a caller passing
            // -1 for Project Control matches that team.
            var current = Math.Max(currentTeamId, 0);
            return p.Teams.Where(t => t.TeamId != current).ToList();
        }

        /// <summary>
        /// What opening a parent's link means: the project and the team to
        /// open - the last team used for it if the user has one, else its
        /// only one.  Null when the link's project is no longer openable or
        /// holds no membership (team 0 = Project Control).
        /// </summary>
        public static (ProjectSelectionProject? Project, ProjectSelectionTeam? Team)
            TeamForLink(ProjectSelectionModel model, int projectId)
        {
            var p = model.Projects.FirstOrDefault(x => x.ProjectId == projectId && x.IsEnabled);
            if (p == null || p.Teams.Count == 0) return (null, null);

            // When there is no last team and several teams exist, the team is null while the
            // project is still returned, so the caller must choose.
            var team = p.LastOpenedTeam ?? (p.Teams.Count == 1 ? p.Teams[0] : null);
            return (p, team);
        }

        /// <summary>
        /// Assemble the model from one row per (client, asset, project,
        /// team): organisations from visible projects (first appearance),
        /// counts, the last-opened project and team marked, and the default
        /// client.
        /// </summary>
        public static ProjectSelectionModel Build(
            IEnumerable<ProjectSelectionMembership> rows, LastSelection? last = null,
            bool includeProjectControl = true)
        {
            // A null selection is treated as no selection, so the ProjectId and ClientId checks
            // below compare against its values rather than throwing.
            last ??= LastSelection.None;

            // Group by project identity - ClientName alone would merge two
            // organisations sharing a name.
            var groups = new List<(ProjectSelectionMembership First, List<ProjectSelectionMembership> Rows)>();
            foreach (var r in rows)
            {
                // With Project Control excluded, a project whose only row is its Project Control
                // row forms no group and therefore disappears entirely.
                if (!includeProjectControl && r.TeamId <= 0)
                    continue;

                // This is a linear search for each row, so the cost is quadratic in the number of
                // projects; group order follows first appearance.
                var i = groups.FindIndex(g => g.First.ClientId == r.ClientId
                                              && g.First.AssetId == r.AssetId
                                              && g.First.ProjectId == r.ProjectId);
                if (i < 0)
                    groups.Add((r, new List<ProjectSelectionMembership> { r }));
                else
                    groups[i].Rows.Add(r);
            }

            var projects = new List<ProjectSelectionProject>();
            ProjectSelectionProject? lastOpenedProject = null;

            foreach (var (firstRow, membership) in groups)
            {
                // State, names and ids are taken from the group's first row only; later rows for
                // the same project contribute just their team fields.
                var (isVisible, isEnabled, isDemo) = ForState(firstRow.ProjectState);

                var isLastOpened = last.ProjectId != 0 && firstRow.ProjectId == last.ProjectId;
                var lastTeam = -1;
                if (isLastOpened)
                {
                    // Team ids are compared after clamping so that a stored -1 matches a last
                    // selection of team 0.
                    lastTeam = membership.FindIndex(t => Math.Max(t.TeamId, 0) == last.TeamId);
                    // If the remembered team is no longer a membership, the first team of the
                    // last-opened project becomes its default instead.
                    if (lastTeam < 0) lastTeam = 0;
                }

                var teams = new List<ProjectSelectionTeam>();
                for (var ti = 0; ti < membership.Count; ti++)
                {
                    var t = membership[ti];
                    // Every team id at or below 0 is folded to 0, which IsProjectControl and the
                    // Project Control label rely on.
                    var teamId = Math.Max(t.TeamId, 0);
                    var team = RoleOf(t.TeamRole, teamId);
                    teams.Add(new ProjectSelectionTeam
                    {
                        TeamId = teamId,
                        Name = teamId == 0 ? ProjectControlLabel : t.TeamName,
                        Role = team,
                        RoleChip = RoleChip(team),
                        RoleDescription = Base.Rel.Rel_Parent_User.GetRoleDesc(team),
                        PendingAccessRequests = t.PendingAccessRequests,
                        IsLastOpened = ti == lastTeam
                    });
                }

                var project = new ProjectSelectionProject
                {
                    ClientId = firstRow.ClientId,
                    ClientName = firstRow.ClientName,
                    AssetId = firstRow.AssetId,
                    AssetName = firstRow.AssetName,
                    ProjectId = firstRow.ProjectId,
                    Name = firstRow.ProjectName,
                    State = (Base.Objects.Project.ProjectStates)firstRow.ProjectState,
                    IsVisible = isVisible,
                    IsEnabled = isEnabled,
                    IsDemo = isDemo,
                    IsLastOpened = isLastOpened,
                    Teams = teams
                };
                projects.Add(project);
                // Project ids are compared without the client, so if two groups share a ProjectId
                // the later one becomes the last-opened project.
                if (isLastOpened) lastOpenedProject = project;
            }

            // Organisations from the visible projects, first appearance.  By
            // client id - two organisations can share a name, and a switcher
            // that aliased them would file projects under the wrong one.
            var orgs = new List<OrganisationEntry>();
            foreach (var p in projects.Where(p => p.IsVisible))
            {
                var i = orgs.FindIndex(o => o.ClientId == p.ClientId);
                // The first visible project's ClientName names the organisation, and later names
                // for the same id are ignored.
                if (i < 0) orgs.Add(new OrganisationEntry(p.ClientId, p.ClientName, 1));
                else orgs[i] = orgs[i] with { Count = orgs[i].Count + 1 };
            }
            var total = projects.Count(p => p.IsVisible);

            // Default: the last-opened project's organisation if it is visible, else the last
            // organisation if the visible projects include it, else the first.
            int defClient;
            if (lastOpenedProject != null && lastOpenedProject.IsVisible) defClient = lastOpenedProject.ClientId;
            else if (last.ClientId != 0 && orgs.Any(o => o.ClientId == last.ClientId)) defClient = last.ClientId;
            else defClient = orgs.FirstOrDefault()?.ClientId ?? 0;

            return new ProjectSelectionModel
            {
                Projects = projects,
                Organisations = orgs,
                AllOrganisations = new OrganisationEntry(0, AllOrganisationsLabel, total),
                LastOpened = lastOpenedProject,
                DefaultClientId = defClient
            };
        }
    }
}
