using System.Collections.ObjectModel;
using System.ComponentModel;

using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails;

/// <summary>
/// Backs the Activity EVM Data card. The read-only preview drives this with
/// <see cref="LoadSample"/>; the activity screen loads the real planned-work lines
/// via <see cref="LoadInstanceAsync(int,int,double,EvTechnique,ActivityInstance.State)"/>
/// (editable, with add/remove).
///
/// The card is work-based: planned figures are shown in hours. The label/value
/// helpers (PV/EV/AC, CV/SV, CPI/SPI/EAC) are computed from the work rows.
/// </summary>
public class ActivityEvmsViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private void Raise(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    private readonly AeToolset _ae;

    private const string Good = "Success";
    private const string Bad = "Error";
    private const string Neutral = "TextMuted";

    public ObservableCollection<ActivityEvmsRow_VM> Rows { get; } = new();
    public ObservableCollection<RoleOption> AvailableRoles { get; } = new();

    public ActivityEvmsViewModel(AeToolset ae) { _ae = ae; }

    private bool _isSample;
    public bool IsSample { get => _isSample; private set { _isSample = value; Raise(nameof(IsSample)); Raise(nameof(IsSampleBannerVisible)); Raise(nameof(IsSampleFooterVisible)); } }
    // Split for the card bindings: the sample bar shows only in the read-only
    // preview; the project-info footer rides with it.
    public bool IsSampleBannerVisible => IsSample;
    public bool IsSampleFooterVisible => IsSample;

    private bool _isEditable;
    /// <summary>True when rows can be added/removed/edited (live model).</summary>
    public bool IsEditable { get => _isEditable; set { _isEditable = value; Raise(nameof(IsEditable)); Raise(nameof(IsAddBarVisible)); Raise(nameof(CanAdd)); } }

    /// <summary>The add-line bar is visible only once the screen has allowed editing,
    /// never on the read-only preview.</summary>
    public bool IsAddBarVisible => IsEditable;

    private RoleOption _selectedRole;
    public RoleOption SelectedRole
    {
        get => _selectedRole;
        set { _selectedRole = value; Raise(nameof(SelectedRole)); Raise(nameof(CanAdd)); }
    }

    private string _hoursText = "";
    public string HoursText
    {
        get => _hoursText;
        set { _hoursText = value; Raise(nameof(HoursText)); Raise(nameof(CanAdd)); }
    }

    public bool CanAdd => IsEditable && SelectedRole != null
        && double.TryParse(HoursText, out var h) && h > 0;

    /// <summary>The new line to add, or false if the bar isn't complete/valid.</summary>
    public bool TryGetNewLine(out int roleId, out double hours)
    {
        roleId = SelectedRole?.Id ?? 0;
        if (roleId > 0 && double.TryParse(HoursText, out hours) && hours > 0) return true;
        hours = 0; return false;
    }

    public bool HasRows => Rows.Count > 0;
    public bool IsEmptyVisible => !HasRows;
    public bool IsContentVisible => HasRows;
    public double PlannedValueTotal => Rows.Sum(r => r.PlannedValue);
    public double EstimatedHoursTotal => Rows.Sum(r => r.EstimatedHours);

    private void RecomputeTotal()
    {
        Raise(nameof(PlannedValueTotal));
        Raise(nameof(EstimatedHoursTotal));
        RaiseEarnedValue();
    }

    /// <summary>
    /// Wires the earned-value math (EvmsEarnedValue) over this card's planned
    /// work. The screen pushes the actual hours, technique and state here right
    /// after loading.
    /// </summary>
    public void SetEarnedValue(double actualHours, EvTechnique technique, ActivityInstance.State state)
    {
        _actualHours = actualHours;
        _technique = technique;
        _state = state;
        _hasEv = true;
        RaiseEarnedValue();
    }

    /// <summary>
    /// Recomputed on every read from the current hours total, so each display getter runs a fresh
    /// Compute; the figures follow the rows only after RaiseEarnedValue fires.
    /// </summary>
    private EvmsEarnedValueResult Ev => Telbevex.Base.Business.Evms.EvmsEarnedValue.Compute(EstimatedHoursTotal, _actualHours, _technique, _state);
    private bool _hasEv;
    private double _actualHours;
    private Telbevex.Base.Business.Evms.EvTechnique _technique;
    private Telbevex.Base.Objects.ActivityInstance.State _state;

    public bool IsEarnedValueVisible => _hasEv && HasRows;
    /// <summary>
    /// Dollar mode needs a live load with at least one row that has actual hours; the sample always
    /// stays in hours.
    /// </summary>
    public bool IsDollarMode => !IsSample
        && Rows.Any(r => r.HasActual);

    private double PvDollars => PlannedValueTotal;
    /// <summary>
    /// Earned dollars scale the planned dollars by the hours-based percent complete, e.g. 1,000
    /// planned at 40% gives 400.
    /// </summary>
    private double EvDollars => PlannedValueTotal * Ev.PercentComplete;
    private double AcDollars => Rows.Sum(r => r.ActualCost);

    // Hour-mode figures: straight off the EV result.
    public string PvHoursDisplay => $"{Ev.Bcws:0.##} h";
    public string EvHoursDisplay => $"{Ev.Bcwp:0.##} h";
    public string AcHoursDisplay => $"{Ev.Acwp:0.##} h";
    public string PercentCompleteDisplay => Ev.PercentComplete.ToString("P0");
    public string CvDisplay => IsDollarMode ? FormatSignedCurrency(EvDollars - AcDollars) : FormatSigned(Ev.CostVariance);
    public string SvDisplay => IsDollarMode ? FormatSignedCurrency(EvDollars - PvDollars) : FormatSigned(Ev.ScheduleVariance);
    public string CpiDisplay => IsDollarMode
        ? (AcDollars > 0 ? (EvDollars / AcDollars).ToString("0.00") : "—")
        : Ev.CostPerformanceIndex is double c ? c.ToString("0.00") : "—";
    /// <summary>
    /// The schedule index has no dollar form, so it always comes from the hours result.
    /// </summary>
    public string SpiDisplay => Ev.SchedulePerformanceIndex is double s ? s.ToString("0.00") : "—";
    public string EacDisplay => IsDollarMode
        ? (EvDollars > 0 ? (PvDollars * AcDollars / EvDollars).ToString("C0") : "—")
        : Ev.EstimateAtCompletion is double e ? $"{e:0.##} h" : "—";

    // Dollar-mode figures: monetary BCWS (the table's own total), BCWP
    // (BCWS × % complete), ACWP summed from the rows' actual cost.
    public string PvDollarsDisplay => PlannedValueTotal.ToString("C");
    public string EvDollarsDisplay => (PlannedValueTotal * Ev.PercentComplete).ToString("C");
    public string AcDollarsDisplay => IsDollarMode ? AcDollars.ToString("C") : "";
    public bool IsAcDollarsVisible => IsDollarMode;

    public string EvUnitsNote => IsDollarMode
        ? "Cost figures are computed from per-line booked hours × role rates; % complete is the activity's audited sign-off progress."
        : "Earned value is computed in hours; % complete is the activity's audited sign-off progress. Actual hours and state are live.";
    public string TechniqueDisplay => TechniqueLabel(Ev.TechniqueApplied);
    public string EvNote => Ev.Note;
    public bool IsEvNoteVisible => !string.IsNullOrEmpty(Ev.Note);

    // Status keys let the markup style CV/SV/CPI/SPI with green/red/muted brushes.
    public string CvStatusKey => IsDollarMode ? VarianceKey(EvDollars - AcDollars) : VarianceKey(Ev.CostVariance);
    public string SvStatusKey => IsDollarMode ? VarianceKey(EvDollars - PvDollars) : VarianceKey(Ev.ScheduleVariance);
    public string CpiStatusKey => IsDollarMode ? IndexKey(AcDollars > 0 ? EvDollars / AcDollars : null) : IndexKey(Ev.CostPerformanceIndex);
    public string SpiStatusKey => IndexKey(Ev.SchedulePerformanceIndex);

    /// <summary>
    /// The small tolerance keeps rounding noise just below zero from turning a break-even variance
    /// red.
    /// </summary>
    private static string VarianceKey(double v) => v >= -0.0001 ? Good : Bad;
    /// <summary>
    /// With no index (no actuals or no plan) the figure gets the muted style, not red.
    /// </summary>
    private static string IndexKey(double? i) => i is null ? Neutral : (i.Value >= 0.9999 ? Good : Bad);

    private static string FormatSigned(double v) => $"{(v >= 0 ? "+" : "")}{v:0.##} h";
    /// <summary>
    /// Currency uses a true minus sign with the absolute value, so the format's own negative
    /// pattern never applies.
    /// </summary>
    private static string FormatSignedCurrency(double v) => $"{(v >= 0 ? "+" : "−")}{Math.Abs(v):C}";
    /// <summary>
    /// Any technique not listed falls back to the 0 / 100 label.
    /// </summary>
    private static string TechniqueLabel(EvTechnique t) => t switch
    {
        EvTechnique.ZeroHundred => "0 / 100",
        EvTechnique.FiftyFifty => "50 / 50",
        EvTechnique.PercentComplete => "% Complete",
        EvTechnique.WeightedMilestone => "Weighted milestone",
        EvTechnique.LOE => "Level of effort",
        EvTechnique.Apportioned => "Apportioned",
        _ => "0 / 100",
    };

    /// <summary>
    /// Every derived display must be raised here, since none of them has its own setter; a new
    /// figure that is left out will not refresh.
    /// </summary>
    private void RaiseEarnedValue()
    {
        Raise(nameof(IsEarnedValueVisible));
        Raise(nameof(PvHoursDisplay)); Raise(nameof(EvHoursDisplay)); Raise(nameof(AcHoursDisplay));
        Raise(nameof(PercentCompleteDisplay)); Raise(nameof(CvDisplay)); Raise(nameof(SvDisplay));
        Raise(nameof(CpiDisplay)); Raise(nameof(SpiDisplay)); Raise(nameof(EacDisplay));
        Raise(nameof(PvDollarsDisplay)); Raise(nameof(EvDollarsDisplay));
        Raise(nameof(IsDollarMode)); Raise(nameof(AcDollarsDisplay)); Raise(nameof(IsAcDollarsVisible));
        Raise(nameof(EvUnitsNote));
        Raise(nameof(TechniqueDisplay));
        Raise(nameof(EvNote)); Raise(nameof(IsEvNoteVisible));
        Raise(nameof(CvStatusKey)); Raise(nameof(SvStatusKey));
        Raise(nameof(CpiStatusKey)); Raise(nameof(SpiStatusKey));
    }

    private void Add(ActivityEvmsRow_VM row)
    {
        // Each row's Changed event feeds the totals, so edits within a row update PV, hours and
        // EV.
        row.Changed += RecomputeTotal;
        Rows.Add(row);
    }

    public void Load(IEnumerable<ActivityEvmsRowModel> rows, bool isSample)
    {
        // Clearing does not detach Changed handlers, so old rows still hold a link back to this
        // view model.
        Rows.Clear();
        foreach (var r in rows) Add(new ActivityEvmsRow_VM(r));
        // IsSample is set after the rows, so the dollar-mode check sees the final row set.
        IsSample = isSample;
        Raise(nameof(HasRows));
        Raise(nameof(IsEmptyVisible));
        Raise(nameof(IsContentVisible));
        RecomputeTotal();
    }

    /// <summary>
    /// Sample for the read-only preview: two line items with a couple of
    /// variables — straight math (1.5·{a:101}) and a composite
    /// ({a:101} / ({a:102} / {a:103})) — so the variable rows + math formulas show.
    /// </summary>
    public void LoadSample()
    {
        ActivityEvmsRowModel[] rows =
        {
            new("Electrical Engineer", 180.00, "1.5 * {a:101}",
                new[] { new ActivityEvmsVarModel(101, "Length (m)", 120) }),
            new("Cable Installer", 95.00, "{a:101} / ({a:102} / {a:103})",
                new[] { new ActivityEvmsVarModel(101, "Length (m)", 120),
                        new ActivityEvmsVarModel(102, "Current Rating (A)", 32),
                        new ActivityEvmsVarModel(103, "Diameter OA (mm)", 18) }),
        };
        Load(rows, isSample: true);
    }

    /// <summary>
    /// Preview lands in read-only mode.
    /// </summary>
    public void ShowSample(double actualHours, EvTechnique technique, Telbevex.Base.Objects.ActivityInstance.State state)
    {
        IsEditable = false;
        LoadSample();
        SetEarnedValue(actualHours, technique, state);
    }

    // --- Live wiring ------------------------------------------------------
    private int _instanceId, _projectId;

    /// <summary>
    /// Load a real instance's planned-work lines for the activity screen: editable,
    /// with add/remove. Resolves each line's resource role → name + rate from the
    /// project's roles; falls back to the sample when no planned work exists yet.
    /// </summary>
    public async System.Threading.Tasks.Task LoadInstanceAsync(int instanceId, int projectId, double actualHours,
        Telbevex.Base.Business.Evms.EvTechnique technique, Telbevex.Base.Objects.ActivityInstance.State state)
    {
        _instanceId = instanceId;
        _projectId  = projectId;
        _actualHours = actualHours;
        _technique = technique;
        _state = state;
        // Load the id→name/rate directory the line rows reference.
        var roles = await _ae.GetProjectResourceRolesAsync(projectId);
        AvailableRoles.Clear();
        // Stable alpha order by name: the directory comes keyed by id.
        foreach (var r in roles.OrderBy(r => r.D))
            AvailableRoles.Add(new RoleOption(r.id, r.D ?? "", r.Rate ?? 1));
        await ReloadLinesAsync(hasLinesFallsBackToSample: true);
    }

    private async System.Threading.Tasks.Task ReloadLinesAsync(bool hasLinesFallsBackToSample = false)
    {
        var lines = await _ae.ListInstanceResourceAssignmentsAsync(_instanceId);
        // ToDictionary throws if the directory holds a duplicate role id.
        var byId  = AvailableRoles.ToDictionary(r => r.Id);
        // An instance with no planned work yet shows the sample.
        if (lines.Count == 0 && hasLinesFallsBackToSample)
        {
            LoadSample();
            // The sample still allows adding here, so the first real line can be entered over it.
            IsEditable = true;
            SetEarnedValue(_actualHours, _technique, _state);
            return;
        }
        var models = new List<ActivityEvmsRowModel>(lines.Count);
        foreach (var x in lines)
        {
            byId.TryGetValue(x.ResourceRoleId, out var rr);
            // A line whose role is not in the directory shows "Role <id>" at rate 1; missing
            // estimated hours count as 0.
            models.Add(new ActivityEvmsRowModel(rr?.Name ?? $"Role {x.ResourceRoleId}", rr?.Rate ?? 1,
                                    null, Array.Empty<ActivityEvmsVarModel>(),
                                    x.EstimatedHours ?? 0, x.RelId, x.AssignmentId, x.ActualHours));
        }
        Load(models, isSample: false);
        IsEditable = true;
        SetEarnedValue(_actualHours, _technique, _state);
    }

    /// <summary>
    /// Add a planned-work line and reflect it in the card. No-op unless
    /// a role and a positive hours figure are entered.
    /// </summary>
    public async System.Threading.Tasks.Task AddLineAsync()
    {
        if (!TryGetNewLine(out var roleId, out var hours)) return;
        // The new line takes the next sequence number, which equals the current row count; while
        // the sample is shown, there are no real rows yet, so it starts at 0.
        var seq = IsSample ? 0 : Rows.Count;
        await _ae.CreateInstanceResourceAssignmentAsync(_instanceId, roleId, hours, seq);
        HoursText = "";
        // The bar is reset before reloading, and the null role turns CanAdd off.
        SelectedRole = null;
        await ReloadLinesAsync();
    }

    /// <summary>
    /// Remove a planned-work line by its relation id together with its linked
    /// assignment, then refresh the card. Rows without a relation id (RelId == 0) are ignored.
    /// </summary>
    public async System.Threading.Tasks.Task RemoveLineAsync(ActivityEvmsRow_VM row)
    {
        // Sample rows have no relation id, so they cannot be removed.
        if (row.RelId <= 0) return;
        await _ae.DeleteResourceAssignmentAsync(row.RelId, row.AssignmentId);
        await ReloadLinesAsync();
    }

    /// <summary>
    /// One project role offered by the add-line picker: its id, display name,
    /// and the rate per hour.
    /// </summary>
    public sealed class RoleOption
    {
        public RoleOption(int id, string name, double rate) { Id = id; Name = name; Rate = rate; }
        public int    Id      { get; }
        public string Name    { get; }
        public double Rate    { get; }
        public string Display => $"{Name} ({Rate:C}/h)";
    }
}
