/*
 * Wraps one Telbevex team linked to a project as a list row. The constructor stores the team and
 * its client and project links, then matches the team to an entry in the scope's allTeamAEs list
 * to fill the colour brush and code, and finally sets the icon and description. Colour and code
 * are only filled in when a matching entry exists.
 */
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;

namespace Telbevex.Desktop.ProjectControl.ConfigureTeams
{
    public class TeamsItem_VM : Base_VM
    {
        private Project _project;
        public Team _teamAE;
        public Team _teamTelbevex;
        private Rel_Client_Team _client_team;
        private Rel_Project_Team _project_team;
        /// <summary>
        /// HasTeamBrush starts false and TeamBrush starts white, and a row keeps both when no match
        /// or no colour is found.
        /// </summary>
        private bool _HasTeamBrush = false;

        /// <summary>
        /// It pulls the field from queried data. 
        /// It is a system field.
        /// </summary>
        public string Code { get; set; } = null;
        public bool HasCode => !string.IsNullOrWhiteSpace(Code);
        

        /// <summary>
        /// Looks for the allTeamAEs entry whose TeamTelbevexId equals this team's id. With no match
        /// it returns before the brush, the code or any notification is touched, so Code stays null
        /// and HasCode false.
        /// </summary>
        private void ResolveTeamAE()
        {
            _teamAE = App.CurrentScopeContainer.allTeamAEs?.FirstOrDefault(q => q.TeamTelbevexId == _teamTelbevex.id);
            if(_teamAE == null) return;
            var color_rgb = _teamAE.GetTeamColorRGB();
            if(color_rgb != null)
            {
                // The first three values of the colour array are used as red, green and blue.
                TeamBrush = new SolidColorBrush(Color.FromRgb(color_rgb[0], color_rgb[1], color_rgb[2]));
                HasTeamBrush = true;
            }
            // The code is read from this team's own first system attribute, not from the matched
            // entry.
            var code_field = _teamTelbevex.SystemAtts[0].DataRec;
            if(code_field != null)
            {
                Code = code_field.vString();
            }
            // Code is an auto-property, so listeners hear of it, and of HasCode derived from it,
            // only through these explicit raises.
            RaisePropertyChanged(nameof(Code));
            RaisePropertyChanged(nameof(HasCode));
        }

        public MaterialIconKind IconKind { get; set; }
        public Brush IconBrush { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; private set; }

        public Brush TeamBrush
        {
            get => _TeamBrush;
            set
            {
                _TeamBrush = value; RaisePropertyChanged();
            }
        }

        public bool HasTeamBrush
        {
            get => _HasTeamBrush;
            set
            {
                _HasTeamBrush = value;
                RaisePropertyChanged();
            }
        }
        private Brush _TeamBrush = Brushes.White;


        public TeamsItem_VM(CachedImages ci, Project project, Team teamTelbevex, Rel_Client_Team client_team, Rel_Project_Team project_team)
        {
            _project = project;
            _teamTelbevex = teamTelbevex;
            _client_team = client_team;
            _project_team = project_team;
            ResolveTeamAE();

            IconStyle IconStyle = ci.GetIconStyleFromObj(ObjTypes.Team, 0, 0);
            IconKind = IconStyle.Kind;
            IconBrush = IconBrushKeys.ResolveBrush(IconStyle);
            Description = teamTelbevex.D;
        }
    }
}
