using System;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ProjectSelection;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// One team membership of a project tile: the team (or Project Control) the user can open the
    /// project in, with the user's role there.
    /// </summary>
    public class ProjectSelectionTileRow_VM : Base_VM
    {
        readonly ProjectSelectionTile_VM _tile;
        readonly Project _project;
        readonly ClientAssetProjectTeamUser _captu;

        public ProjectSelectionTileRow_VM(ProjectSelectionTile_VM tile, Project project, ClientAssetProjectTeamUser captu)
        {
            _tile = tile;
            _project = project;
            _captu = captu;
        }

        /// <summary>The team id; 0 for Project Control (stored as -1 or 0), as the selection rules fold it.</summary>
        public int TeamId => _captu.o4?.id is int x and > 0 ? x : 0;

        /// <summary>The team's name, or "Project Control".</summary>
        public string GoButtonContent => TeamId == 0 ? ProjectSelectionRules.ProjectControlLabel : _captu.o4?.D;

        public string RoleText => Base.Rel.Rel_Parent_User.GetRoleDesc(
            ProjectSelectionRules.RoleOf(_captu.rel4?.rtC ?? 0, TeamId));

        /// <summary>Access requests waiting for the user in this team, as the membership carries them.</summary>
        public int AccessRequests => _captu.rel4?.Seq ?? 0;

        public string AutomationId => $"ProjectTile.Project.{_project?.id ?? 0}.Team.{TeamId}";

        /// <summary>Opens the project in this team (Project Control passes no team).</summary>
        public Task GoClicked()
            => _tile.ProjectSelection_Selected(_captu.team_user, _captu.ToCAP(), TeamId == 0 ? null : _captu.team);
    }
}
