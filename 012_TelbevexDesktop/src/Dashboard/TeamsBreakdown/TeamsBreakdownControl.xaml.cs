using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown;

/// <summary>
/// Teams overview code-behind: opens the team members window and places the waiting panel.
/// </summary>
public partial class TeamsBreakdownControl : UserControl
{
    // A page of this panel and the cards beside it both fit at once from this width up.
    private const double SideBySideMinWidth = 1480;

    public TeamsBreakdownControl()
    {
        InitializeComponent();
        this.SizeChanged += (_, e) => this.PlaceAttentionPanel(e.NewSize.Width);
        this.btnTeamMembers.Click += (_, _) => TeamMembersWindow.Open();
    }

    /// <summary>
    /// Puts the waiting panel in a right-hand column while the cards beside it stay readable, and
    /// back beneath them when the page is too narrow to share.
    /// </summary>
    private void PlaceAttentionPanel(double width)
    {
        bool side_by_side = width >= SideBySideMinWidth;
        Grid.SetRow(this.attentionPanel, side_by_side ? 0 : 1);
        Grid.SetColumn(this.attentionPanel, side_by_side ? 1 : 0);
        Grid.SetColumnSpan(this.attentionPanel, side_by_side ? 1 : 2);
        // NaN clears the fixed width so the panel stretches across both columns when stacked.
        this.attentionPanel.Width = side_by_side ? 340 : double.NaN;
        this.attentionPanel.HorizontalAlignment = side_by_side ? System.Windows.HorizontalAlignment.Left : System.Windows.HorizontalAlignment.Stretch;
    }
}
