/*
 * Shows a team picker dialog, then looks up each picked team's AE record for the current project.
 * The return convention is the same in both methods: null means cancelled, failed, or nothing
 * usable came out, and an empty list means the user chose no team.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows.TeamPicker;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Teams;
using Telbevex.L4.Toolbox.Telbevex.Tools.Teams;
using System.Windows;
using static Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.AppWorkflows;

public static class SelectTeams
{
    public static List<Team> SelectTeamB2is(
        Rel_ActivityRuleset_Teams.enRequiredActions context,
        bool multiSelect,
        bool allowNone,
        string? noneTooltip = null,
        IEnumerable<int>? alreadyAddedAeIds = null)
    {
        try
        {
            // Any exception while building or showing the window is shown as a notification, and
            // the method then returns null.
            var teamPickerWindow = new TeamPickerWindow(new TeamPicker_VM(context, multiSelect, allowNone, noneTooltip, alreadyAddedAeIds));
            CustomChromeLibrary.ModalDialog.Show(teamPickerWindow);

            // NoTeam gives an empty list and Picked gives a copy of PickedTeams; any other outcome
            // gives null.
            return teamPickerWindow.Outcome switch
            {
                TeamPickerOutcome.NoTeam => new List<Team>(),
                TeamPickerOutcome.Picked => teamPickerWindow.PickedTeams.ToList(),
                _ => null,
            };
        }
        catch (Exception ex)
        {
            Display.Notify("Error", ex.Message, category: Category.Error);
        }
        return null;
    }
    public static async Task<List<Team>> SelectTeamAEs(
        Rel_ActivityRuleset_Teams.enRequiredActions context,
        bool allowNone,
        bool? multiSelect = null,
        string? noneTooltip = null,
        IEnumerable<int>? alreadyAddedAeIds = null)
    {
        // When not given, multi-select is on only for picking checking teams.
        bool mode_multi_select = multiSelect ?? (context == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking);

        var teamsTelbevex = SelectTeamB2is(context, mode_multi_select, allowNone, noneTooltip, alreadyAddedAeIds);
        if (teamsTelbevex == null)
            return null;
        if (teamsTelbevex.Count == 0)
            return new List<Team>();

        var teamsAE = new List<Team>();
        var missing = new List<string>();
        foreach (var teamTelbevex in teamsTelbevex)
        {
            // Teams are looked up one at a time by id, B cast to int, and D.
            var teamAE = await Tools.AE.GetTeamAEFromTeamTelbevexAsync(teamTelbevex.id, (int)teamTelbevex.B, teamTelbevex.D);
            if (teamAE == null)
            {
                // A missing team is named by D, or by its id when D is null.
                missing.Add(teamTelbevex.D ?? teamTelbevex.id.ToString());
                continue;
            }
            teamsAE.Add(teamAE);
        }

        if (missing.Count > 0)
        {
            const string title = "Team not ready on this project";
            // A single notification lists all missing teams with matching grammar, for example "A,
            // B have no record in this project yet, so they were not added."
            Display.Notify(
                title,
                $"{string.Join(", ", missing)} {(missing.Count == 1 ? "has" : "have")} no record in this project yet, so {(missing.Count == 1 ? "it was" : "they were")} not added.",
                category: Category.Error);
        }
        // If every picked team is missing, the caller gets null, the same as a cancel.
        if (teamsAE.Count == 0) return null;
        return teamsAE;
    }
}
