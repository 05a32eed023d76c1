/*
 * Loads one scope's earned-value dashboard and turns it into bindable state. LoadAsync fetches the
 * data through the toolset and keeps it in _data. It then refills the folder, drill-row and marker
 * collections in place and builds the time-phased Series from the weekly inputs. Most KPI, SPI and
 * note properties are computed on read from _data or Series and have no change notification of
 * their own, so RaiseAll must run after each load for the view to refresh. The three small classes
 * at the end wrap single result rows and format their values for display.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.DataResults.Evms;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.Dashboard;

/// <summary>
/// In-progress EVM dashboard: the EVM KPIs (BAC/EV/AC/CV/CPI/EAC) beside
/// the schedule indicator SPI, the cost-variance folder bars, the sign-off markers, and the drill-down table.
/// </summary>
public sealed class EvmsDashboardViewModel : BusyViewModelBase
{
    /// <summary>
    /// The toolset whose LoadEvmsDashboardAsync supplies every loaded value.
    /// </summary>
    private readonly AeToolset          _ae;
    /// <summary>
    /// The last fetched result: null before any load and after a failed one. Every KPI property
    /// reads it directly, so changing it without calling RaiseAll leaves the view stale.
    /// </summary>
    private          EvmsDashboardData? _data;

    public EvmsDashboardViewModel(AeToolset ae)
    {
        _ae = ae;
    }
    /// <summary>
    /// Backs HasData, which is true only when data arrived and TotalActivities is above zero. An
    /// empty scope therefore shows no data while LoadFailed stays false.
    /// </summary>
    private          bool               _hasData;
    private bool _loadFailed;
    private string?    _loadErrorMessage;
    private EvmsTimeSeries? _series;
    private          EvmsMarker_VM?     _selectedMarker;

    /// <summary>
    /// The drill-row cap, kept so IsDrillCapped can compare Rows against the same limit that was
    /// sent with the fetch. Its default matches LoadAsync's default.
    /// </summary>
    private int _maxDrillRows = 500;

    /// <summary>
    /// These collections keep the same instances for the view model's lifetime and are cleared and
    /// refilled on every load, so bindings never need to be re-pointed.
    /// </summary>
    public ObservableCollection<EvmsFolderBar_VM> Folders { get; } = new();
    public ObservableCollection<EvmsDrillRow_VM>  Rows    { get; } = new();
    public ObservableCollection<EvmsMarker_VM>    Markers { get; } = new();

	public bool HasData
        
    {
        get => _hasData;
        private set => SetProperty(ref _hasData, value);
    }

    /// <summary>True when the load attempt ran but returned no data — distinct from the "nothing loaded yet" state in <see cref="HasData"/>.</summary>
    public bool LoadFailed
    {
        get => _loadFailed;
        private set => SetProperty(ref _loadFailed, value);
    }

    /// <summary>
    /// The diagnostic message when <see cref="LoadFailed"/> is set, kept alongside the failed flag
    /// so the window can show *why* the load failed. Null unless <see cref="LoadFailed"/> is true.
    /// </summary>
    public string? LoadErrorMessage
    {
        get => _loadErrorMessage;
        private set => SetProperty(ref _loadErrorMessage, value);
    }

    /// <summary>The bucketed BCWS/BCWP/ACWP-over-time curve, or null (timeline not loaded).</summary>
    public EvmsTimeSeries? Series
    {
        get => _series;
        private set => SetProperty(ref _series, value);
    }

    /// <summary>
    /// True when the timeline curve has at least one point to draw.
    /// </summary>
    public bool IsTimePhasingAvailable
        => Series?.Points is { Count: > 0 };

    /// <summary>
    /// Besides its own notification, the setter raises HasSelectedMarker, because that property
    /// reads the field and would not refresh otherwise.
    /// </summary>
    public EvmsMarker_VM? SelectedMarker
    {
        get => _selectedMarker;
        set
        {
            SetProperty(ref _selectedMarker, value);
            OnPropertyChanged(nameof(HasSelectedMarker));
        }
    }

    public bool HasSelectedMarker => _selectedMarker is not null;

    /// <summary>
    /// Has three cases. With unscheduled activities, e.g. 120 scheduled and 3 unscheduled, it names
    /// both counts and the BCWS left off the curve. With none unscheduled it names only the
    /// scheduled count. With no Series it is empty.
    /// </summary>
    public string ScheduleBasisNote
        => Series is not null && Series.UnscheduledCount != 0
            ? $"{Series.ScheduledCount:N0} activities date-anchored · {Series.UnscheduledCount:N0} unscheduled ({Series.UnscheduledBcwsDollars:C0} BCWS off-curve)"
            : Series is not null
                ? $"{Series.ScheduledCount:N0} activities date-anchored (WP window or due date)"
                : "";

    // ---- KPI presentation ----------------------------------------------
    public string BacDisplay        => _data?.Kpis.BacDollars.ToString("C0") ?? "—";
    /// <summary>
    /// The subtitles fall back to an empty string when there is no data, while the headline values
    /// show an em dash.
    /// </summary>
    public string BacSubtitle       => _data is null ? "" : $"{_data.Kpis.BacHours:N0} h · {_data.Kpis.TotalActivities:N0} activities";

    public string EvDisplay         => _data?.Kpis.BcwpDollars.ToString("C0") ?? "—";
    public string EvSubtitle        => _data is null ? "" : $"{_data.Kpis.PctEarned:P0} of budget — audited";

    public string AcDisplay         => _data?.Kpis.AcwpDollars.ToString("C0") ?? "—";
    public string AcSubtitle        => _data is null ? "" : $"{_data.Kpis.AcwpHours:N0} h booked";

    public string CvDisplay         => _data is null ? "—" : FormatSignedCurrency(_data.Kpis.CvDollars);
    /// <summary>
    /// Uses a half-cent tolerance so rounding noise is not flagged: −0.004 maps to "Success" and
    /// −0.01 to "Error". A null _data maps to the muted key.
    /// </summary>
    public string CvStatusKey       => _data is null ? "TextMuted" : _data.Kpis.CvDollars >= -0.005 ? "Success" : "Error";

    public string CpiDisplay        => _data?.Kpis.Cpi is { } c ? c.ToString("0.00") : "—";
    /// <summary>
    /// Any CPI from 0.9999 upward counts as on budget. A missing CPI maps to the muted key rather
    /// than to "Error".
    /// </summary>
    public string CpiStatusKey      => _data?.Kpis.Cpi is { } c ? (c >= 0.9999 ? "Success" : "Error") : "TextMuted";

    public string EacDisplay        => _data?.Kpis.EacDollars is { } e ? e.ToString("C0") : "—";
    /// <summary>
    /// Needs a positive BAC to judge the EAC. For example, BAC 1000 and EAC 1000.004 gives
    /// "Success", EAC 1000.01 gives "Error", and BAC 0 gives the muted key.
    /// </summary>
    public string EacStatusKey      => _data?.Kpis.EacDollars is { } e && _data.Kpis.BacDollars > 0
        ? (e <= _data.Kpis.BacDollars + 0.005 ? "Success" : "Error")
        : "TextMuted";

    // ---- Schedule indicator ---------------------------------------
	// Shown beside the cost indicators.

    public string SpiDisplay        => Series is { Points: { Count: > 0 } pts }
                                       && pts[^1].Spi is { } s ? s.ToString("0.00") : "—";
    /// <summary>
    /// SPI display and status both come from the last point of the series, pts[^1]. With no points
    /// or a null Spi the value is an em dash and the key is muted.
    /// </summary>
    public string SpiStatusKey      => Series is { Points: { Count: > 0 } pts }
                                       && pts[^1].Spi is { } s ? (s >= 0.9999 ? "Success" : "Error") : "TextMuted";
    /// <summary>
    /// Follows IsTimePhasingAvailable, so it changes only when Series changes and RaiseAll runs.
    /// </summary>
    public string SpiSubtitle       => IsTimePhasingAvailable ? "earned $ per planned-to-date $" : "needs time-phased data";

    // ---- Coverage + drill freshness -------------------------------------------------
    public string CoverageNote      => _data is null ? "" : $"{_data.Kpis.WithLinesCount:N0} of {_data.Kpis.TotalActivities:N0} activities carry resource lines · {_data.Kpis.WithActualsCount:N0} have booked actuals · {_data.Kpis.AcceptedCount:N0} accepted";

    /// <summary>True when the drill-down was capped server-side (<see cref="Rows"/> is the worst-by-|CV$|
    /// slice, not the whole scope).</summary>
    public bool IsDrillCapped
        => _data is { } d && Rows.Count < d.Kpis.TotalActivities
           && Rows.Count >= _maxDrillRows;

    /// <summary>
    /// Capping needs both fewer rows than activities and at least _maxDrillRows rows. With a cap of
    /// 500, 1200 activities and 500 rows it is capped. With 400 activities and 400 rows it is not,
    /// and the note is empty.
    /// </summary>
    public string DrillCapNote
        => _data is { } d && IsDrillCapped
            ? $"Showing the worst {Rows.Count:N0} of {d.Kpis.TotalActivities:N0} activities by cost variance."
            : "";

    /// <summary>
    /// Runs the page-load fetch against the pivot temp-table reference of the loaded scope.
    /// </summary>
    public async Task LoadAsync(string? tempTableRef, int maxDrillRows = 500)
    {
        // Set before the fetch so IsDrillCapped and the server use the same limit.
        _maxDrillRows = maxDrillRows;
        // The finally block clears the busy state even if the fetch throws.
        Update_Busy_Status(true, "Loading Earned Value dashboard...");
        try
        {
            string? error = null;
            // A blank reference skips the toolset call and goes straight to the failed state with
            // its own message.
            if (string.IsNullOrWhiteSpace(tempTableRef))
            {
                _data = null;
                error = "No scope is loaded (missing pivot temp-table reference).";
            }
            else
            {
                // The toolset returns the data and an error message as a tuple, and either may be
                // null.
                var (data, trueError) = await _ae.LoadEvmsDashboardAsync(tempTableRef, maxDrillRows);
                _data = data;
                error = trueError;
            }
            // The error is kept only when no data arrived. A message returned alongside data is
            // dropped, keeping LoadErrorMessage null unless LoadFailed is set.
            LoadFailed      = _data is null;
            LoadErrorMessage = _data is null ? error : null;

            // Cleared on every path, including failure, so rows from a previous scope never stay
            // on screen.
            Folders.Clear();
            Rows.Clear();
            Markers.Clear();
            SelectedMarker = null;

            if (_data is not null)
            {
                // An empty folder list is handled separately because Enumerable.Max throws on an
                // empty sequence. For CVs of −400, 200 and 0 the maximum is 400, giving bar
                // fractions 1.0, 0.5 and 0. When every CV is zero each fraction is 0, which avoids
                // division by zero.
                var maxFolderMagnitude = _data.Folders.Count == 0
                    ? 0
                    : _data.Folders.Max(f => Math.Abs(f.CvDollars));
                foreach (var f in _data.Folders)
                    Folders.Add(new EvmsFolderBar_VM(f.FolderLabel, f.ActivityCount, f.CvDollars, f.CvHours,
                        maxFolderMagnitude > 0 ? Math.Abs(f.CvDollars) / maxFolderMagnitude : 0));

                foreach (var r in _data.Rows)
                    Rows.Add(new EvmsDrillRow_VM(r));

                foreach (var m in _data.Markers)
                    Markers.Add(new EvmsMarker_VM(m));
                // Preselects the first marker, or null when there are none.
                SelectedMarker = Markers.FirstOrDefault();

                // Built against today's date, so the same data yields a different curve on a later
                // day.
                Series = EvmsTimePhasing.Build(
                    _data.BcwsAnchors, _data.BcwpWeekly, _data.AcwpWeekly,
                    DateOnly.FromDateTime(DateTime.Today));
            }
            else
            {
                // A failed load clears the curve, so SPI and the schedule note fall back to their
                // empty states.
                Series = null;
            }

            // Set after Series and the collections are filled, so views reacting to HasData see
            // complete content.
            HasData = _data is not null && _data.Kpis.TotalActivities > 0;
            RaiseAll();
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }

    /// <summary>
    /// Lists each computed property that reads _data or Series. A new property of that kind must be
    /// added here, or it will not refresh after a load.
    /// </summary>
    private void RaiseAll()
    {
        OnPropertyChanged(nameof(BacDisplay));       OnPropertyChanged(nameof(BacSubtitle));
        OnPropertyChanged(nameof(EvDisplay));        OnPropertyChanged(nameof(EvSubtitle));
        OnPropertyChanged(nameof(AcDisplay));        OnPropertyChanged(nameof(AcSubtitle));
        OnPropertyChanged(nameof(CvDisplay));        OnPropertyChanged(nameof(CvStatusKey));
        OnPropertyChanged(nameof(CpiDisplay));       OnPropertyChanged(nameof(CpiStatusKey));
        OnPropertyChanged(nameof(EacDisplay));       OnPropertyChanged(nameof(EacStatusKey));
        OnPropertyChanged(nameof(CoverageNote));     OnPropertyChanged(nameof(IsDrillCapped)); OnPropertyChanged(nameof(DrillCapNote));
        OnPropertyChanged(nameof(SpiDisplay));       OnPropertyChanged(nameof(SpiStatusKey));  OnPropertyChanged(nameof(SpiSubtitle));
        OnPropertyChanged(nameof(IsTimePhasingAvailable));
        OnPropertyChanged(nameof(ScheduleBasisNote));
    }

    /// <summary>
    /// Writes a Unicode minus or a plus before the absolute value in the current culture's
    /// whole-currency format. In en-US, −1234.6 becomes "−$1,235", and zero shows with a plus.
    /// </summary>
    private static string FormatSignedCurrency(double value)
        => (value < 0 ? "−" : "+") + Math.Abs(value).ToString("C0");
}

/// <summary>One folder's cost-variance bar, normalized against the largest magnitude folder.</summary>
public sealed class EvmsFolderBar_VM(
    string folderLabel, int activityCount,
    double cvDollars, double cvHours, double magnitude)
{
    /// <summary>
    /// Blank or whitespace labels become "(no folder)".
    /// </summary>
    public string FolderLabel   { get; } = string.IsNullOrWhiteSpace(folderLabel)
                                             ? "(no folder)" : folderLabel;
    public int    ActivityCount { get; } = activityCount;
    public double CvDollars     { get; } = cvDollars;
    public double CvHours       { get; } = cvHours;
    /// <summary>
    /// Set by LoadAsync as this folder's |CV| divided by the largest |CV| among the folders.
    /// </summary>
    public double Magnitude     { get; } = magnitude; // 0..1 — the bar's width fraction  
    /// <summary>
    /// Uses the same half-cent tolerance as the dashboard's CV status.
    /// </summary>
    public bool IsOver        => CvDollars < -0.005;
    public string CvDisplay  => (CvDollars < 0 ? "−" : "+") + Math.Abs(CvDollars).ToString("C0");
    public string CvStatusKey => IsOver ? "Error" : "Success";
    /// <summary>
    /// 1 gives "1 activity"; 0 or more than one gives "activities".
    /// </summary>
    public string CountDisplay => $"{ActivityCount} activit{(ActivityCount == 1 ? "y" : "ies")}";
}

/// <summary>One drill-down row — an activity and bookings' cost variance.</summary>
public sealed class EvmsDrillRow_VM
{
    /// <summary>
    /// Every property reads the wrapped row on each access. Nothing is cached.
    /// </summary>
    private readonly EvmsDashboardActivityRow _row;

    public EvmsDrillRow_VM(EvmsDashboardActivityRow row) => _row = row;

    public int ActivityId   => _row.ActivityId;
    public string ActivityName
        => !string.IsNullOrWhiteSpace(_row.ActivityName) ? _row.ActivityName : $"Activity {_row.ActivityId}";

    public string FolderLabel
        => !string.IsNullOrWhiteSpace(_row.FolderLabel) ? _row.FolderLabel : "—";

    public bool   HasLines  => _row.LineCount > 0;
    /// <summary>
    /// Unknown technique values fall back to "0/100", the same label as ZeroHundred.
    /// </summary>
    public string TechniqueLabel => ((EvTechnique)_row.EvTechnique) switch
    {
        EvTechnique.ZeroHundred      => "0/100",
        EvTechnique.FiftyFifty       => "50/50",
        EvTechnique.PercentComplete  => "% complete",
        EvTechnique.WeightedMilestone => "Milestone*",
        EvTechnique.LOE              => "LOE",
        EvTechnique.Apportioned      => "Apportioned*",
        _                            => "0/100",
    };

    public string BcwsDisplay       => _row.BcwsHours.ToString("N1");
    /// <summary>
    /// The factor is a fraction: 0.42 shows as "42%".
    /// </summary>
    public string PctEarnedDisplay  => _row.BcwpFactor.ToString("P0");
    public string BcwpDisplay       => _row.BcwpHours.ToString("N1");
    public string AcwpDisplay       => _row.AcwpHours.ToString("N1");

    public string CvDisplay         => (_row.CvDollars < 0 ? "−" : "+") + Math.Abs(_row.CvDollars).ToString("C0");
    public string CvStatusKey       => _row.CvDollars >= -0.005 ? "Success" : "Error";
    public string CpiDisplay        => _row.Cpi is { } c ? c.ToString("0.00") : "—";
    /// <summary>
    /// Converts the raw state number to the ActivityInstance state enum for its description. The
    /// raw number stays available through ActivityState.
    /// </summary>
    public string StateLabel        => ActivityInstance.GetStateDescription((ActivityInstance.State)_row.ActivityState);
    public int    ActivityState     => _row.ActivityState;
}

/// <summary>One sign-off marker.</summary>
public sealed class EvmsMarker_VM
{
    /// <summary>
    /// A read-only wrapper over one sign-off marker that formats its values for display.
    /// </summary>
    private readonly EvmsSignoffMarker _m;

    public EvmsMarker_VM(EvmsSignoffMarker m) => _m = m;

    public int    ActivityId   => _m.ActivityId;
    public string ActivityName
        => !string.IsNullOrWhiteSpace(_m.ActivityName) ? _m.ActivityName : $"Activity {_m.ActivityId}";

    public string SignedBy     => !string.IsNullOrWhiteSpace(_m.SignedBy) ? _m.SignedBy : "(unknown)";
    public DateTime SignedAt   => _m.SignedAt;
    /// <summary>
    /// Formatted with the current culture's day and month names.
    /// </summary>
    public string SignedAtDisplay => _m.SignedAt.ToString("ddd d MMM yyyy, HH:mm");
    public string TransitionDisplay
        => ActivityInstance.GetStateDescription((ActivityInstance.State)_m.StateBefore) + " → " +
           ActivityInstance.GetStateDescription((ActivityInstance.State)_m.StateAfter);
    public string ListDisplay  => ActivityName + " — " + ActivityInstance.GetStateDescription((ActivityInstance.State)_m.StateAfter);
    public string EvidenceTitle => ActivityName + " — " + ActivityInstance.GetStateDescription((ActivityInstance.State)_m.StateAfter);
    /// <summary>
    /// Shows the raw numeric states, while TransitionDisplay shows their descriptions.
    /// </summary>
    public string EvidenceMeta  => $"Signed {SignedBy} · {SignedAtDisplay} · state {_m.StateBefore} → {_m.StateAfter}";
}
