using Telbevex.Base;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.StateRollup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One selection card on the pivot map: its <see cref="MemberIds"/> placed at
  /// (<see cref="CanvasX"/>, <see cref="CanvasY"/>), with a completion rollup, a per-state
  /// summary and a one-line status text.</summary>
  public sealed class SelectorRef_VM : Base_VM
  {
    /// <summary>The saved key for this card.</summary>
    public int PersistId { get; set; }

    /// <summary>The card's title.</summary>
    public string Title
    {
      get => _title;
      set
      {
        _title = value;
        RaisePropertyChanged(nameof(Title));
      }
    }

    /// <summary>Percentage of members complete; a plain stored value set wherever the card is
    /// built or refreshed.</summary>
    public double RollupPercent
    {
      get => _rollupPercent;
      set
      {
        _rollupPercent = value;
        RaisePropertyChanged(nameof(RollupPercent));
        // Subtitle shows the percentage, so it must be re-raised whenever the percentage changes.
        RaisePropertyChanged(nameof(Subtitle));
      }
    }
    private double _rollupPercent;

    /// <summary>Per-state rollup of this card's resolved member set. Assigning it recomputes
    /// <see cref="StateTotalCount"/> and <see cref="StateRollupBrush"/>.</summary>
    private List<ActivityStateForAppScope> _stateSummary = new();
    public List<ActivityStateForAppScope> StateSummary
    {
      get => _stateSummary;
      set
      {
        // A null assignment is stored as an empty list so ComputeStateRollup always gets a list.
        _stateSummary = value ?? new List<ActivityStateForAppScope>();
        // Recompute before raising, so handlers reading StateTotalCount or the brush see the new
        // values.
        ComputeStateRollup();
        RaisePropertyChanged(nameof(StateSummary));
        RaisePropertyChanged(nameof(StateRollupBrush));
        RaisePropertyChanged(nameof(StateTotalCount));
        RaisePropertyChanged(nameof(StateTotalText));
        RaisePropertyChanged(nameof(HasStateSummary));
      }
    }

    /// <summary>When this node's <see cref="StateSummary"/> was last queried.</summary>
    public DateTime? StateSummaryQueriedUtc { get; set; }

    /// <summary>Per-state activity counts.</summary>
    public List<int> StateCount { get; set; } = new();

    /// <summary>Total activities counted in <see cref="StateSummary"/>.</summary>
    public int StateTotalCount { get; private set; }

    public bool HasStateSummary => StateTotalCount > 0;

    /// <summary>
    /// Zero gives an empty string so the badge shows nothing rather than "0"; N0 adds grouping
    /// separators, e.g. 1,234.
    /// </summary>
    public string StateTotalText => StateTotalCount > 0 ? StateTotalCount.ToString("N0") : "";

    /// <summary>Brush drawn from the per-state rollup; transparent when there is none.</summary>
    public Brush StateRollupBrush { get; private set; } = Brushes.Transparent;

    private void ComputeStateRollup()
    {
      var rollup = PivotNodeDisplay.Rollup(_stateSummary);
      StateTotalCount = rollup.Total;
      // A null brush from the builder falls back to transparent, so bindings never get null.
      StateRollupBrush = StateRollupDisplay.BuildBrush(rollup) ?? Brushes.Transparent;
    }

    /// <summary>
    /// The selector weight, clamped to [0,1] on set. Runtime-only, never persisted.
    /// </summary>
    public double WeightFactor
    {
      get => _weightFactor;
      set
      {
        // Example: -0.3 is stored as 0 and 1.7 as 1; NaN fails both comparisons and passes through
        // unchanged.
        var clamped = value < 0d ? 0d : (value > 1d ? 1d : value);
        // Setting the same clamped value raises no notification.
        if (_weightFactor == clamped) return;
        _weightFactor = clamped;
        RaisePropertyChanged(nameof(WeightFactor));
      }
    }
    private double _weightFactor;

    /// <summary>
    /// Marks this card a milestone gate: a single-activity membership that completes on its own,
    /// not a grouping.
    /// </summary>
    public bool IsGate
    {
      get => _isGate;
      set
      {
        _isGate = value;
        RaisePropertyChanged(nameof(IsGate));
        // Subtitle depends on IsGate, so changes to it must be re-raised.
        RaisePropertyChanged(nameof(Subtitle));
      }
    }
    private bool _isGate = false;

    /// <summary>The card's id, minted once at construction and stable for its whole life.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    /// <summary>True when this card's membership came from the pivot.</summary>
    public bool FromPivot { get; set; }

    /// <summary>Activity count captured when the card was created; shown when the live members
    /// are empty.</summary>
    public int CountHint { get; set; }

    /// <summary>Optional display note; when set it replaces the count line in
    /// <see cref="Subtitle"/>.</summary>
    public string? Note { get; set; }

    /// <summary>The pivot node's id this card was captured from, or 0.</summary>
    public int SourceObjId { get; set; } = 0;

    /// <summary>Drawing position inside the map canvas; raises change notification so bindings
    /// follow a dragged card.</summary>
    public double CanvasX
    {
      get => _canvasX;
      set
      {
        _canvasX = value;
        RaisePropertyChanged(nameof(CanvasX));
      }
    }
    private double _canvasX = 0.0;

    public double CanvasY
    {
      get => _canvasY;
      set
      {
        _canvasY = value;
        RaisePropertyChanged(nameof(CanvasY));
      }
    }
    private double _canvasY = 0.0;

    /// <summary>Count shown in the title row: the member count, or, with no members, the larger
    /// of <see cref="CountHint"/> and the added activities.</summary>
    public int Count => MemberIds.Count > 0 ? MemberIds.Count : Math.Max(CountHint, AddedActivityIds.Count);

    /// <summary>How many scopes were captured into this card: pending scopes plus saved
    /// scope ids above 0.</summary>
    public int SourceCount => PendingScopes.Count + SavedScopeIds.Count(s => s > 0);

    public string StatusHex { get; set; }

    /// <summary>Single text rollup of the card's status; when set, <see cref="Subtitle"/>
    /// shows it in place of the percentage.</summary>
    public string? StatusName
    {
      get => _statusName;
      set
      {
        _statusName = value;
        RaisePropertyChanged(nameof(StatusName));
        RaisePropertyChanged(nameof(Subtitle));
      }
    }
    private string? _statusName;

    /// <summary>True only when this card has no members, no scopes and no added activities:
    /// shown as "no activities yet" instead of "0 activities".</summary>
    private bool IsContentless => Count == 0 && PendingScopes.Count == 0
      && SavedScopeIds.Count == 0 && AddedActivityIds.Count == 0;

    /// <summary>One line under <see cref="Title"/>, e.g. "143 activities · 68%" or "143
    /// activities · 2 sources".</summary>
    public string Subtitle
    {
      get
      {
        // The checks run in priority order: gate, then note, then status or percentage, then
        // source count. Reordering them changes which text wins.
        if (IsGate) return "milestone gate";
        // Note, StatusHex and several count inputs raise no change notification, so Subtitle only
        // refreshes when some other setter raises it.
        if (!string.IsNullOrEmpty(Note)) return Note!;
        if (SourceCount <= 0)
        {
          if (!string.IsNullOrEmpty(StatusName)) return $"{Count} activit{(Count == 1 ? "y" : "ies")} · {StatusName}";
          // The percentage is rounded to a whole number, e.g. 25.0 shows as "25%".
          return IsContentless ? "(no activities yet)" : $"{Count} activit{(Count == 1 ? "y" : "ies")} · {RollupPercent:0}%";
        }

        // Once any source exists, the source count replaces both the status and the percentage.
        return $"{Count} activit{(Count == 1 ? "y" : "ies")} · {SourceCount} source{(SourceCount == 1 ? "" : "s")}";
      }
    }

    public List<int> SavedScopeIds { get; } = new();

    public List<SavedScope> PendingScopes { get; } = new();

    public NodeGrain Grain { get; set; } = NodeGrain.Set;

    public List<int> AddedActivityIds { get; } = new();

    private string _title = "";

    public List<int> MemberIds { get; } = new();
  }
}
