using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Themes;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown;

/// <summary>
/// Presentation state for one team's row: its total and share, its state progress, and where its
/// items currently sit.
/// </summary>
public sealed class TeamRow_VM : Base_VM
{
    public const string UnassignedLabel = "(no Team)";
    /// <summary>The dashboard's own label for Project Control's sub-node under a team.</summary>
    public const string ProjectControlLabel = "Project Control";

    private readonly TeamsBreakdown_VM _parent;
    private readonly List<int> _waitingStates;
    private readonly List<int> _checkingStates;

    public PivotNodeWPF_VM Node { get; }
    public string Name { get; }
    /// <summary>Abbreviation to show beside the name; empty when none is set.</summary>
    public string Abbreviation { get; }
    public bool HasAbbreviation => this.Abbreviation.Length > 0;

    /// <summary>
    /// The team's colour from the dashboards as a solid brush; a faint grey for work with no team.
    /// </summary>
    public Brush TeamSwatch { get; }
    public bool IsUnassigned { get; }

    public int Total { get; }
    public string TotalDisplay => this.Total.ToString("N0");
    /// <summary>The team's share of the visible total, e.g. "15.4%".</summary>
    public string ShareDisplay { get; }
    /// <summary>True when the team's share of the visible total is less than 1 percent.</summary>
    public bool IsSmall { get; }

    /// <summary>The team's items in each state bucket, each in the bucket's colour.</summary>
    public IReadOnlyList<BarSegment_VM> StateSegments { get; }
    /// <summary>The team's items placed with the team, with Project Control, or with another team.</summary>
    public IReadOnlyList<BarSegment_VM> SitSegments { get; }
    /// <summary>The largest sit placement as a sentence, e.g. "43.0% with Project Control". Empty for a team with no items.</summary>
    public string SitDisplay { get; }

    public int Approved { get; }
    /// <summary>Approved as a 0–100 value for a progress bar; shown as <see cref="ApprovedDisplay"/> in words.</summary>
    public int ApprovedPercent { get; }
    public string ApprovedDisplay { get; }

    /// <summary>Work with Project Control awaiting final release.</summary>
    public int AwaitingFinal { get; }
    /// <summary>Work escalated to Project Control.</summary>
    public int Escalated { get; }
    /// <summary>Escalated plus released: the count waiting on Project Control, shown in red when positive.</summary>
    public int WaitingOnYou => this.AwaitingFinal + this.Escalated;
    public string WaitingOnYouDisplay => this.WaitingOnYou.ToString("N0");
    /// <summary>True when the team has work waiting on Project Control; drives the red emphasis.</summary>
    public bool HasWaitingOnYou => this.WaitingOnYou > 0;
    /// <summary>True when the team has escalated work.</summary>
    public bool HasEscalated => this.Escalated > 0;

    /// <summary>Work submitted for a check, awaiting its result.</summary>
    public int InChecking { get; }
    public string InCheckingDisplay => this.InChecking.ToString("N0");
    /// <summary>True when the team has work out for a check; drives the caption above it.</summary>
    public bool HasInChecking => this.InChecking > 0;
    /// <summary>The checking count's share of the team's work, e.g. "7.1% of the team's work".</summary>
    public string InCheckingShareDisplay => $"{TeamsOverviewFormat.Percent(this.InChecking, this.Total)} of the team's work";

    /// <summary>How pressing a team's waiting work is; higher is more pressing.</summary>
    public int AttentionScore => this.Escalated * 10 + this.AwaitingFinal * 3 + this.InChecking;

    /// <summary>The waiting count broken down by queue, e.g. "16 awaiting final approval · 37 escalated".</summary>
    public string WaitingOnYouDetail
    {
        get
        {
            var parts = new List<string>();
            // Queue names come from the parent, with the text given here as the fallback wording.
            if (this.AwaitingFinal > 0) parts.Add($"{this.AwaitingFinal:N0} {this._parent.NameOf(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval, "awaiting final approval")}");
            if (this.Escalated > 0) parts.Add($"{this.Escalated:N0} {this._parent.NameOf(ActivityStateForAppScope.PC_Index.Flagged, "escalated")}");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>True when the team has items and fewer than 10,000 of them.</summary>
    public bool CanOpenInSpreadsheet { get; }
    /// <summary>True when the team's escalated or awaiting-final work is present and fewer than 10,000 items.</summary>
    public bool CanOpenWaitingInSpreadsheet { get; }
    /// <summary>True when the team's work out for a check is present and fewer than 10,000 items.</summary>
    public bool CanOpenCheckingInSpreadsheet { get; }
    /// <summary>Opens this team's items in a spreadsheet.</summary>
    public ICommand OpenSpreadsheetCommand { get; }
    /// <summary>Opens this team's escalated and awaiting-final work in a spreadsheet.</summary>
    public ICommand OpenWaitingSpreadsheetCommand { get; }
    /// <summary>Opens this team's work out for a check in a spreadsheet.</summary>
    public ICommand OpenCheckingSpreadsheetCommand { get; }



    /// <param name="buckets">Every state bucket the user is allowed to view, each with its colour and the states it covers; used both for the state segments and for the per-category counts.</param>
    public TeamRow_VM(TeamsBreakdown_VM parent, PivotNodeWPF_VM node, IReadOnlyList<ActivityStateForAppScope> buckets, int scopeTotal)
    {
        _parent = parent;
        Node = node;
        Name = node.Description ?? "";
        // Work with no team is recognised only by its label, so the label must match the pivot's
        // description exactly.
        IsUnassigned = Name == UnassignedLabel;
        // Teams are matched by name; when no team matches, the abbreviation stays empty.
        Team? matched_team = IsUnassigned ? null : App.CurrentScopeContainer.allTeamAEs.FirstOrDefault(q => q.D == Name);
        Abbreviation = matched_team?.Abbreviation ?? "";
        // GetHexColorForValue must return at least three bytes, read as red, green and blue.
        TeamSwatch = IsUnassigned ? ThemeManager.Brush("TextFaint", Brushes.Gray) : new SolidColorBrush(ToColor(parent.allDashboards_VM.GetHexColorForValue(node)));
        var grouped = PivotNode_VM.GetGroupedStateCounts(node.StateCount, [.. buckets]);
        // The total counts only the buckets passed in, so states the user may not view are left
        // out of the total and the share.
        Total = grouped.Sum(g => g.itemCount);
        ShareDisplay = TeamsOverviewFormat.Percent(this.Total, scopeTotal);
        // When the scope total is zero, no team is marked small.
        IsSmall = scopeTotal > 0 && (this.Total * 100.0 / scopeTotal) < 1.0;

        var stateSegments = new List<BarSegment_VM>();
        foreach (var bucket in buckets)
        {
            // A bucket with no items still gets a zero segment, so every row has the same segments
            // in the same order.
            var count = grouped.FirstOrDefault(g => g.index == bucket.index)?.itemCount ?? 0;
            stateSegments.Add(new BarSegment_VM(bucket.short_name, count, Total, parent.BrushForBucket(bucket)));
        }
        StateSegments = stateSegments;

        // Outside the Project Control view the approved, waiting and checking counts stay zero,
        // and the state lists stay empty so they cannot open anything.
        if (parent.IsProjectControlView)
        {
            // A queue missing from the visible buckets yields no states and a zero count.
            List<int> state_ids(ActivityStateForAppScope.PC_Index idx) => buckets.FirstOrDefault(b => b.index == (int)idx)?.included_states ?? [];
            static int count_of(ActivityStateForAppScope.PC_Index idx, ref List<ActivityStateForAppScope> grouped) => grouped.FirstOrDefault(g => g.index == (int)idx)?.itemCount ?? 0;
            Approved = count_of(ActivityStateForAppScope.PC_Index.Approved, ref grouped);
            AwaitingFinal = count_of(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval, ref grouped);
            Escalated = count_of(ActivityStateForAppScope.PC_Index.Flagged, ref grouped);
            InChecking = count_of(ActivityStateForAppScope.PC_Index.AwaitingSignOff, ref grouped);
            // The waiting list joins released and escalated states, to match WaitingOnYou.
            _waitingStates = [.. state_ids(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval).Concat(state_ids(ActivityStateForAppScope.PC_Index.Flagged))];
            _checkingStates = state_ids(ActivityStateForAppScope.PC_Index.AwaitingSignOff);
        }
        else
        {
            _waitingStates = [];
            _checkingStates = [];
        }
        // Approved percent is computed after the branch, so it is 0 outside the Project Control
        // view.
        ApprovedPercent = TeamsOverviewFormat.PercentValue(Approved, Total);
        ApprovedDisplay = TeamsOverviewFormat.Percent(Approved, Total);

        int with_team = 0, with_pc = 0, with_other = 0;
        if (node.Children is not null)
        {
            foreach (PivotNode_VM grandchild in node.Children)
            {
                // Sub-nodes are sorted by their description. The Project Control label is checked
                // before the team's own name, so a team with that name counts as Project Control.
                var count = grandchild.StateCount?.Sum() ?? 0;
                if (grandchild.Description == ProjectControlLabel) with_pc += count;
                else if (grandchild.Description == Name) with_team += count;
                else with_other += count;
            }
        }
        SitSegments =
        [
            new BarSegment_VM("With the team", with_team, Total, ThemeManager.Brush("Accent", Brushes.SteelBlue)),
            new BarSegment_VM("With Project Control", with_pc, Total, ThemeManager.Brush("TextFaint", Brushes.Gray)),
            new BarSegment_VM("With another team", with_other, Total, ThemeManager.Brush("Feed.TeamChange", Brushes.MediumPurple)),
        ];
        // On a tie, OrderByDescending is stable, so the earlier segment wins: the team first, then
        // Project Control.
        var largest = SitSegments.OrderByDescending(s => s.Count).First();
        // The phrase is picked by reference, since the segments carry display labels in a
        // different case.
        var largest_phrase = ReferenceEquals(largest, SitSegments[0]) ? "with the team" : ReferenceEquals(largest, SitSegments[1]) ? "with Project Control" : "with another team";
        // If every count is zero, the sentence is left empty rather than showing "0%".
        SitDisplay = largest.Count == 0 ? "" : $"{TeamsOverviewFormat.Percent(largest.Count, this.Total)} {largest_phrase}";

        // Spreadsheets open only for between 1 and 9,999 items; this bound is repeated for each
        // command.
        CanOpenInSpreadsheet = this.Total > 0 && this.Total < 10000;
        CanOpenWaitingInSpreadsheet = this.WaitingOnYou > 0 && this.WaitingOnYou < 10000;
        CanOpenCheckingInSpreadsheet = this.InChecking > 0 && this.InChecking < 10000;
        // Passing null opens every state, not no states.
        OpenSpreadsheetCommand = new CommandHandler(async () => await OpenAsync(null), () => CanOpenInSpreadsheet);
        OpenWaitingSpreadsheetCommand = new CommandHandler(async () => await OpenAsync(_waitingStates), () => CanOpenWaitingInSpreadsheet);
        OpenCheckingSpreadsheetCommand = new CommandHandler(async () => await OpenAsync(_checkingStates), () => CanOpenCheckingInSpreadsheet);
    }

    private static Color ToColor(byte[] rgb) => Color.FromRgb(rgb[0], rgb[1], rgb[2]);

    /// <summary>
    /// Opens this team's items in <paramref name="visibleStates"/>, or in every state when
    /// null is passed.
    /// </summary>
    public Task OpenAsync(List<int>? visibleStates) => this._parent.RunOpenAsync(() => this._parent.OpenTeamSpreadsheetAsync(this, visibleStates));
}
