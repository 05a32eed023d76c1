/*
 * Turns the server's per-month forecast rows and diagnostics into a stacked bar-chart model. Apply
 * first totals the committed and projected counts and finds the largest month total, then rebuilds
 * one ForecastMonth_Row_VM per server row with bar heights scaled against that maximum. The same
 * call also sets the totals, the summary line and the truncation warning. Each setter also
 * notifies any computed flag that reads its field. The row class holds one month's values and
 * derives its tooltip and total label from them.
 */
using System.Collections.Generic;
using Telbevex.Base.DataResults.Operations;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.Operations;

public class ForecastMonths_VM : Base_VM
{
    /// <summary>
    /// Pixel height the bars are scaled into: each committed and projected height is this value
    /// times that month's count over the largest month TotalCount.
    /// </summary>
    public const double BarAreaHeight = 110.0;

    public System.Collections.ObjectModel.ObservableCollection<ForecastMonth_Row_VM> rows { get; }
        = new System.Collections.ObjectModel.ObservableCollection<ForecastMonth_Row_VM>();

    private int _totalCommitted = 0;
    public int TotalCommitted
    {
        get { return _totalCommitted; }
        set
        {
            _totalCommitted = value;
            RaisePropertyChanged(nameof(TotalCommitted));
            // HasItems reads both totals, so each total's setter must notify it as well.
            RaisePropertyChanged(nameof(HasItems));
        }
    }

    private int _totalProjected = 0;
    public int TotalProjected
    {
        get { return _totalProjected; }
        set
        {
            _totalProjected = value;
            RaisePropertyChanged(nameof(TotalProjected));
            RaisePropertyChanged(nameof(HasItems));
        }
    }

    /// <summary>
    /// False when Apply received null or all-zero rows, since both totals then stay at zero.
    /// </summary>
    public bool HasItems => (_totalCommitted + _totalProjected) > 0;

    private string _summaryDisplay = "";
    public string SummaryDisplay
    {
        get { return _summaryDisplay; }
        set { _summaryDisplay = value; RaisePropertyChanged(nameof(SummaryDisplay)); }
    }

    // Left empty when the server-side spread found no truncations, so the card can hide it cleanly.
    private string _truncationWarning = "";
    public string TruncationWarning
    {
        get { return _truncationWarning; }
        set
        {
            _truncationWarning = value;
            RaisePropertyChanged(nameof(TruncationWarning));
            RaisePropertyChanged(nameof(HasTruncationWarning));
        }
    }

    public bool HasTruncationWarning => !string.IsNullOrEmpty(_truncationWarning);

    public void Apply(List<spOps_ForecastMonth_Row> serverRows, spOps_ForecastDiagnostics_Row diag)
    {
        // Rows are rebuilt from scratch on every call, so repeated refreshes never pile up stale
        // months.
        rows.Clear();
        var totalCommitted = 0;
        var totalProjected = 0;
        // First pass: sums plus the largest single-month TotalCount, which must be known before
        // any bar height in the second pass can be computed.
        var maxTotal = 0;
        if (serverRows != null)
        {
            foreach (var r in serverRows)
            {
                totalCommitted += r.CommittedCount;
                totalProjected += r.ProjectedCount;
                if (r.TotalCount > maxTotal) maxTotal = r.TotalCount;
            }
        }

        TotalCommitted = totalCommitted;
        TotalProjected = totalProjected;
        if (serverRows != null)
        {
            foreach (var r in serverRows)
            {
                // With maxTotal 50, a month with 20 committed and 5 projected gets heights
                // 110*20/50 = 44 and 110*5/50 = 11; when every TotalCount is 0, both heights are
                // set to 0 rather than dividing by zero.
                rows.Add(new ForecastMonth_Row_VM
                {
                    MonthOrder = r.MonthOrder,
                    MonthLabel = r.MonthLabel,
                    CommittedCount = r.CommittedCount,
                    ProjectedCount = r.ProjectedCount,
                    TotalCount = r.TotalCount,
                    CommittedActivities = r.CommittedActivities,
                    // Bars scale against the busiest month's total so the whole stack always fits
                    // BarAreaHeight, and the two segments keep the same committed/projected proportion.
                    CommittedBarHeight = maxTotal > 0 ? BarAreaHeight * r.CommittedCount / maxTotal : 0,
                    ProjectedBarHeight = maxTotal > 0 ? BarAreaHeight * r.ProjectedCount / maxTotal : 0,
                });
            }
        }

        // With diagnostics the summary is prefixed by the recurring and in-scope activity counts;
        // without them only the occurrence totals appear. N0 adds the culture's group separators.
        SummaryDisplay = diag != null
            ? $"{diag.RecurringActivities:N0} recurring of {diag.ActivitiesInScope:N0} in scope · {totalCommitted:N0} committed + {totalProjected:N0} projected occurrences"
            : $"{totalCommitted:N0} committed + {totalProjected:N0} projected occurrences";

        // The warning is built only when diagnostics exist and report at least one truncated
        // activity. Otherwise it is reset to empty, which also clears HasTruncationWarning.
        TruncationWarning = (diag != null && diag.TruncatedActivities > 0)
            ? $"{diag.TruncatedActivities:N0} activities hit the {diag.MaxOccurrencesPerActivity}-occurrence cap - later months are under-counted."
            : "";
    }
}

/// <summary>
/// One month's column in the chart, filled by ForecastMonths_VM.Apply through an object
/// initializer.
/// </summary>
public class ForecastMonth_Row_VM : Base_VM
{
    public int MonthOrder { get; set; }

    private string _monthLabel = "";
    public string MonthLabel
    {
        get { return _monthLabel; }
        set { _monthLabel = value; RaisePropertyChanged(nameof(MonthLabel)); }
    }

    private int _committedCount;
    public int CommittedCount
    {
        get { return _committedCount; }
        set
        {
            _committedCount = value;
            RaisePropertyChanged(nameof(CommittedCount));
            // ToolTipDisplay reads the counts, so each count setter notifies it too.
            RaisePropertyChanged(nameof(ToolTipDisplay));
        }
    }

    private int _projectedCount;
    public int ProjectedCount
    {
        get { return _projectedCount; }
        set
        {
            _projectedCount = value;
            RaisePropertyChanged(nameof(ProjectedCount));
            RaisePropertyChanged(nameof(ToolTipDisplay));
        }
    }

    private int _totalCount;
    public int TotalCount
    {
        get { return _totalCount; }
        set
        {
            _totalCount = value;
            RaisePropertyChanged(nameof(TotalCount));
            // TotalCountDisplay is derived from this field and must be refreshed alongside it.
            RaisePropertyChanged(nameof(TotalCountDisplay));
        }
    }

    // Blank instead of "0" so an empty month stays visually quiet above its stack.
    public string TotalCountDisplay => _totalCount > 0 ? _totalCount.ToString("N0") : "";

    private int _committedActivities;
    public int CommittedActivities
    {
        get { return _committedActivities; }
        set
        {
            _committedActivities = value;
            RaisePropertyChanged(nameof(CommittedActivities));
            RaisePropertyChanged(nameof(ToolTipDisplay));
        }
    }

    private double _committedBarHeight;
    public double CommittedBarHeight
    {
        get { return _committedBarHeight; }
        set { _committedBarHeight = value; RaisePropertyChanged(nameof(CommittedBarHeight)); }
    }

    private double _projectedBarHeight;
    public double ProjectedBarHeight
    {
        get { return _projectedBarHeight; }
        set { _projectedBarHeight = value; RaisePropertyChanged(nameof(ProjectedBarHeight)); }
    }

    /// <summary>
    /// Three-line tooltip: the label, then committed with its activity count, then projected.
    /// </summary>
    public string ToolTipDisplay =>
        $"{MonthLabel}\nCommitted: {_committedCount:N0} (from {_committedActivities:N0} activities)\nProjected: {_projectedCount:N0}";
}
