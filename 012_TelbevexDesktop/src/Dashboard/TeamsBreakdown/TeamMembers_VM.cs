/*
 * Holds the team members window's state. LoadAsync reads the project user report, groups its rows
 * by team and builds a count sentence from those groups. ExportAsync sends the user report to
 * Excel. Both methods set the busy status around their work and show failures as error
 * notifications.
 */
using System.Collections.Generic;
using Telbevex.Base.Business;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown;

/// <summary>
/// Presentation state for the team members window.
/// </summary>
public sealed class TeamMembers_VM : Base_VM
{
    /// <summary>
    /// Shown until LoadAsync replaces it.
    /// </summary>
    private string _CountLine = "Reading the teams...";
    private List<TeamMembersRules.TeamGroup> _Groups = [];

    public string Intro => "Who is in each team on this project, and their role. To change who is in a team, ask your Project Administrator.";
    public string CountLine { get => this._CountLine; private set { this._CountLine = value; this.RaisePropertyChanged(nameof(this.CountLine)); } }

    public List<TeamMembersRules.TeamGroup> Groups { get => this._Groups; private set { this._Groups = value; this.RaisePropertyChanged(nameof(this.Groups)); } }

    public async Task LoadAsync()
    {
        try
        {
            Update_Busy_Status(true, "Reading the teams...");
            var rows = await Tools.Telbevex.GetProjectUserReportAsync(1);
            Groups = TeamMembersRules.Groups(rows);
            // Runs after Groups is set, because it reads the new groups.
            CountLine = TeamMembersRules.CountLine(Groups);
        }
        catch (Exception ex)
        {
            // Groups keeps its earlier value; only the status sentence changes.
            CountLine = "The team members could not be read. Close this window and try again.";
            Display.Notify("Team members", ex.Message, Display2.Category.Error);
        }
        finally
        {
            // Runs on failure too, so the busy state never stays on.
            Update_Busy_Status(false);
        }
    }
    public async Task ExportAsync()
    {
        try
        {
            Update_Busy_Status(true, "Exporting to Excel...");
            // The export uses nothing from Groups.
            await Telbevex.Desktop.ProjectControl.Configure.UserReportExport.ExportAsync();
            
        }
        catch (Exception ex)
        {
            Display.Notify(@$"Error exporting user report.", ex.Message, Display2.Category.Error);
        }
        finally
        {
            Update_Busy_Status(false);
        }

    }
}
