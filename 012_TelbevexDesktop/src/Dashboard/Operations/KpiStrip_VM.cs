/*
 * Holds the headline activity counts and overdue statistics for the dashboard's KPI cards, filled
 * in one step by Apply from a single server row. The plain counts notify from their own setters.
 * The percentage and the Open in Spreadsheet flags are computed on read from the backing fields
 * and are only announced at the end of Apply. Each spreadsheet flag compares its count with the
 * threshold defined on OperationsDashboard_VM.
 */
using Telbevex.Base.DataResults.Operations;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.Operations;

// Bound by the view as a single object so each card just binds to its own property - no per-card
// refiltering on the desktop.
public class KpiStrip_VM : Base_VM
{
    private int _totalActivities;
    public int TotalActivities { get { return _totalActivities; } set { _totalActivities = value; RaisePropertyChanged(nameof(TotalActivities)); } }

    private int _activeCount;
    public int ActiveCount { get { return _activeCount; } set { _activeCount = value; RaisePropertyChanged(nameof(ActiveCount)); } }

    private int _flaggedCount;
    public int FlaggedCount { get { return _flaggedCount; } set { _flaggedCount = value; RaisePropertyChanged(nameof(FlaggedCount)); } }

    private int _acceptedCount;
    public int AcceptedCount { get { return _acceptedCount; } set { _acceptedCount = value; RaisePropertyChanged(nameof(AcceptedCount)); } }

    private int _overdueCount;
    public int OverdueCount { get { return _overdueCount; } set { _overdueCount = value; RaisePropertyChanged(nameof(OverdueCount)); } }

    private int _atRiskCount;
    public int AtRiskCount { get { return _atRiskCount; } set { _atRiskCount = value; RaisePropertyChanged(nameof(AtRiskCount)); } }

    private int _onTrackCount;
    public int OnTrackCount { get { return _onTrackCount; } set { _onTrackCount = value; RaisePropertyChanged(nameof(OnTrackCount)); } }

    private int _noDueDateCount;
    public int NoDueDateCount { get { return _noDueDateCount; } set { _noDueDateCount = value; RaisePropertyChanged(nameof(NoDueDateCount)); } }

    private int? _maxDaysOverdue = null;
    public int? MaxDaysOverdue
    {
        get { return _maxDaysOverdue; }
        set { _maxDaysOverdue = value; RaisePropertyChanged(nameof(MaxDaysOverdue)); RaisePropertyChanged(nameof(MaxDaysOverdueDisplay)); }
    }

    /// <summary>
    /// Shows "-" rather than 0 when null, so a missing figure and zero days stay distinct on the
    /// card.
    /// </summary>
    public string MaxDaysOverdueDisplay => _maxDaysOverdue.HasValue ? _maxDaysOverdue.Value.ToString() : "-";

    private double? _avgDaysOverdue = null;
    public double? AvgDaysOverdue
    {
        get { return _avgDaysOverdue; }
        set { _avgDaysOverdue = value; RaisePropertyChanged(nameof(AvgDaysOverdue)); RaisePropertyChanged(nameof(AvgDaysOverdueDisplay)); }
    }

    /// <summary>
    /// One decimal place, so 4.26 shows as "4.3"; null shows as "-".
    /// </summary>
    public string AvgDaysOverdueDisplay => _avgDaysOverdue.HasValue ? _avgDaysOverdue.Value.ToString("0.0") : "-";

    // Percentage of total in scope that's currently overdue - the at-a-glance "how bad is this" reading.
    public double OverduePercent => TotalActivities > 0 ? System.Math.Round(100.0 * _overdueCount / TotalActivities, 1) : 0;
    /// <summary>
    /// Example: 37 overdue of 240 gives 100*37/240 = 15.416..., rounded to 15.4 and shown as "15.4%
    /// of total". The 0.# format drops a zero decimal, so 25 of 100 shows "25% of total". With no
    /// activities in scope it reads 0.
    /// </summary>
    public string OverduePercentDisplay => $"{OverduePercent:0.#}% of total";

    // The Open in Spreadsheet links are disabled (grayed out) when the count is 0 - there's no
    // point spinning up a whole spreadsheet workbook to display an empty grid - and when the
    // count reaches OpenInSpreadsheetThreshold.
    public bool CanOpenTotalInSpreadsheet => _totalActivities > 0 && _totalActivities < OperationsDashboard_VM.OpenInSpreadsheetThreshold;
    /// <summary>
    /// With the threshold at 10000, a count of 9999 enables the link, while 10000 or 0 disables it.
    /// </summary>
    public bool CanOpenOverdueInSpreadsheet => _overdueCount > 0 && _overdueCount < OperationsDashboard_VM.OpenInSpreadsheetThreshold;
    public bool CanOpenAtRiskInSpreadsheet => _atRiskCount > 0 && _atRiskCount < OperationsDashboard_VM.OpenInSpreadsheetThreshold;
    public bool CanOpenFlaggedInSpreadsheet => _flaggedCount > 0 && _flaggedCount < OperationsDashboard_VM.OpenInSpreadsheetThreshold;

    public void Apply(spOps_Kpis_Row row)
    {
        // A null row resets every count to zero and both overdue-day figures to null, so no values
        // from an earlier scope remain on the cards.
        if (row == null)
        {
            TotalActivities = 0; ActiveCount = 0; FlaggedCount = 0; AcceptedCount = 0;
            OverdueCount = 0; AtRiskCount = 0; OnTrackCount = 0; NoDueDateCount = 0;
            MaxDaysOverdue = null; AvgDaysOverdue = null;
        }
        else
        {
            TotalActivities = row.TotalActivities;
            ActiveCount = row.ActiveCount;
            FlaggedCount = row.FlaggedCount;
            AcceptedCount = row.AcceptedCount;
            OverdueCount = row.OverdueCount;
            AtRiskCount = row.AtRiskCount;
            OnTrackCount = row.OnTrackCount;
            NoDueDateCount = row.NoDueDateCount;
            MaxDaysOverdue = row.MaxDaysOverdue;
            AvgDaysOverdue = row.AvgDaysOverdue;
        }

        // The computed properties have no setters of their own, so they are raised here once every
        // count has been assigned. Raising them earlier would publish values derived from a mix of
        // old and new counts.
        RaisePropertyChanged(nameof(OverduePercent));
        RaisePropertyChanged(nameof(OverduePercentDisplay));
        RaisePropertyChanged(nameof(CanOpenTotalInSpreadsheet));
        RaisePropertyChanged(nameof(CanOpenOverdueInSpreadsheet));
        RaisePropertyChanged(nameof(CanOpenAtRiskInSpreadsheet));
        RaisePropertyChanged(nameof(CanOpenFlaggedInSpreadsheet));
    }
}
