namespace Telbevex.Desktop.AppWorkflows.TeamPicker
{
    /// <summary>Result of showing the team picker: cancelled, no team, or a picked team.</summary>
    public enum TeamPickerOutcome { Cancelled, NoTeam, Picked }
}
