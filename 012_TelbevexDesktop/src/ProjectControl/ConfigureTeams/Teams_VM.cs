/*
 * Backs the team configuration view for one client and project. RefreshAsync fills the teams list
 * with the enabled team links, and ClickCommand lets the user pick a colour for the selected team
 * and save it. Setting SelectedTeam drives IsSingleTeamSelected, and the summary text is
 * recomputed from the list count when a refresh finishes. The busy status turned on in the
 * constructor stays on until RefreshAsync ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Material.Icons;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using Telbevex.WpfInterop.Icons;
using static Telbevex.WpfInterop.Display2;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.ConfigureTeams
{
    public class Teams_VM : Base_VM
    {
        private Client _client;
        private Project _proj;

        public bool IsSingleTeamSelected { get => _IsSingleTeamSelected; set { _IsSingleTeamSelected = value; RaisePropertyChanged(); } }
        public TeamsItem_VM SelectedTeam
        {
            get => _SelectedTeam;
            set
            {
                _SelectedTeam = value;
                // Any non-null selection counts as a single selected team, and clearing the
                // selection turns the flag off.
                if (_SelectedTeam != null)
                {
                    IsSingleTeamSelected = true;
                } else
                {
                    IsSingleTeamSelected = false;
                }

            }
        }

        /// <summary>
        /// Derived from the list count, so bound views see a change only when it is raised. For
        /// example, three rows give "3 teams are on this project."
        /// </summary>
        public string EnabledSummary =>
            teams.Count switch
            {
                0 => "No teams are on this project yet.",
                1 => "1 team is on this project.",
                _ => $"{teams.Count} teams are on this project.",
            };

        public ObservableCollection<TeamsItem_VM> teams { get; set; } = new ObservableCollection<TeamsItem_VM>();

        private bool _IsSingleTeamSelected;
        private TeamsItem_VM _SelectedTeam;
        private ICommand _clickCommand;
        

        //---------------------------------------------------------------------------
        public Teams_VM(ClientAssetProject cap)
        {
            Update_Busy_Status(true, "Loading...");
            _client = cap.client;
            _proj = cap.project;
        }

        /// <summary>
        /// Loads the client-project team links for the current client and project.
        /// </summary>
        public async Task RefreshAsync()
        {
            Update_Busy_Status(true, "Loading...");
            // Clearing first means a failed load leaves an empty list rather than stale rows.
            teams.Clear();

            try
            {
                var rows = (await Tools.Telbevex.GetTeamsForClientProjectAsync(_client.id, _proj.id, false))
                    ?? new List<Tuple3_TeamRel_Client_TeamRel_Project_Team>();

                // Keeps only rows whose project-team link has rtB equal to 1. They are sorted by
                // team description, ignoring case, and a missing description sorts as empty.
                var enabled = rows
                    .Where(r => r.Item3?.rtB == 1)
                    .OrderBy(r => r.Item1.D ?? "", StringComparer.CurrentCultureIgnoreCase);

                // One image cache is shared by every row built in this pass.
                var ci = new CachedImages();
                foreach (var row in enabled)
                {
                    teams.Add(new TeamsItem_VM(ci, _proj, row.Item1, row.Item2, row.Item3));
                }
                RaisePropertyChanged(nameof(EnabledSummary));
            }
            catch (Exception ex)
            {
                Display.Notify("Teams could not be loaded", ex.Message, Display2.Category.Error);
            }
            finally
            {
                // Runs on success and on failure alike, so the busy indicator is cleared either
                // way.
                Update_Busy_Status(false);
            }
        }

        /// <summary>
        /// Gets the click command.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                // Created on first read and reused afterwards. CanExecute is always true, so the
                // command is never disabled.
                return _clickCommand
                    ?? (_clickCommand = new CommandHandler(
                                               () => Clicked(),
                                               () => CanExecute));

            }
        }

        public bool CanExecute => true;

        /// <summary>
        /// Async void: an error thrown after the dialog closes, such as in the save, is caught and
        /// reported here.
        /// </summary>
        public async void Clicked()
        {
            // With no matched entry there is nowhere to store a colour, so the user is told and no
            // dialog opens.
            if (_SelectedTeam?._teamAE == null)
            {
                Display.Notify("This team has no record on the project yet.",
                    "Ask your ActivityExchange Administrators to attach it; its colour is stored there.",
                    Display2.Category.Info);
                return;
            }
            var window = new SetTeamColorWindow();
            var color_rgb = _SelectedTeam._teamAE.GetTeamColorRGB();
            if(color_rgb != null)
            {
                window.Init(System.Windows.Media.Color.FromRgb(color_rgb[0], color_rgb[1], color_rgb[2]));
            }
            else
            {
                // Red is the starting choice when the team has no stored colour.
                window.Init(System.Windows.Media.Colors.Red);
            }
            if (CustomChromeLibrary.ModalDialog.Show(window) == true)
            {
                var color = window.GetSelectedColorValue();
                var color_string = color.ToString();
                // The selection is captured before the await, so the brush is set on the row that
                // was edited even if the selection changes meanwhile.
                var team = _SelectedTeam;
                try
                {
                    // The entry is looked up again by id in the scope's team list. The data record
                    // at index 6 of its system attributes gives the row id that receives the
                    // colour's string form.
                    var color_attr = App.CurrentScopeContainer.allTeamAEs.FirstOrDefault(q => q.id == team._teamAE.id)
                                                    .SystemAtts[6].DataRec;
                    await Tools.AE.UpdateStringByRowIdAsync(color_attr.idD, color_string);
                    // The row is updated only after the save has succeeded.
                    team.TeamBrush = new System.Windows.Media.SolidColorBrush(color);
                    team.HasTeamBrush = true;
                }
                catch (Exception ex)
                {
                    Display.Notify("Team colour could not be saved", ex.Message, Display2.Category.Error);
                }

            }
        }
    }
}
