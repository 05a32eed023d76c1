/*
 * Coordinates the Operations dashboard. Refresh takes the current activity subset from the shared
 * dashboards helper and loads KPI, aging and forecast results for its temporary table in one call.
 * It then hands each result to its child view model. OpenSpreadsheetForContextAsync reuses the
 * subset Refresh stored: it clones it, sets a filter chosen by a context key and opens the result
 * in a spreadsheet. It reports an error instead while no subset has been stored. Exceptions inside
 * either method's try block are caught and shown as notifications.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Dashboard.Operations;

public class OperationsDashboard_VM : Base_VM
{
    // Counts at or above this are too many to open in a spreadsheet from the dashboard, so the
    // matching "Open in Spreadsheet" links are disabled.
    public const int OpenInSpreadsheetThreshold = 10000;

    public KpiStrip_VM kpis { get; }
    public ForecastMonths_VM forecast { get; }
    public AgingBuckets_VM aging { get; }

    private string _lastRefreshedDisplay = "Not yet loaded";
    public string LastRefreshedDisplay
    {
        get { return _lastRefreshedDisplay; }
        set { _lastRefreshedDisplay = value; RaisePropertyChanged(nameof(LastRefreshedDisplay)); }
    }

    private string _scopeDisplay = "";
    public string ScopeDisplay
    {
        get { return _scopeDisplay; }
        set { _scopeDisplay = value; RaisePropertyChanged(nameof(ScopeDisplay)); }
    }

    public System.Collections.ObjectModel.ObservableCollection<string> diagnostics { get; }

    /// <summary>
    /// Reassigned by every Refresh, even when the returned subset is unusable, and read later by
    /// OpenSpreadsheetForContextAsync.
    /// </summary>
    public ActivitySubsetDefinition_VM subset { get; private set; }

    private bool _hasData;
    public bool HasData
    {
        get { return _hasData; }
        set { _hasData = value; RaisePropertyChanged(nameof(HasData)); RaisePropertyChanged(nameof(HasNoData)); }
    }
    public bool HasNoData => !_hasData;

    public OperationsDashboard_VM()
    {
        kpis = new KpiStrip_VM();
        aging = new AgingBuckets_VM();
        forecast = new ForecastMonths_VM();
        diagnostics = new System.Collections.ObjectModel.ObservableCollection<string>();
    }

    public async Task Refresh(AllDashboards_VM helper)
    {
        try
        {
            // The finally block clears this busy status on every exit, including the early return
            // just below.
            Update_Busy_Status(true, "Loading Operations dashboard...");

            subset = helper.get_Subset();
            // Without a temporary table reference there is nothing to query, so the dashboard
            // switches to its no-data state and stops.
            if (subset == null || string.IsNullOrEmpty(subset.TempTableRef))
            {
                HasData = false;
                return;
            }
            var s = subset;

            var tableRef = s.TempTableRef;
            var proj_or_team = App.Proj_or_TeamAE();

            // Show exactly which pivot nodes were pulled in, not just the area they correspond to.
            if (s.scopedNodes != null && s.scopedNodes.Count > 0)
            {
                // A single node shows its raw attribute value, falling back to "All Activities" if
                // the node or its value is null. Two or more show a count such as "3 selected
                // pivot nodes".
                ScopeDisplay = s.scopedNodes.Count == 1
                    ? s.scopedNodes[0]?.RawAttribValue ?? "All Activities"
                    : $"{s.scopedNodes.Count} selected pivot nodes";
            }
            else
            {
                ScopeDisplay = "All Activities";
            }

            GeneralContext.pipeAENew?.WriteToLog("OperationsDashboard_VM.Refresh starting");

            // 0 when the context is a project rather than a team.
            int teamID = proj_or_team is Team t ? t.id : 0;
            // The deconstructed local named aging hides the aging property, which is why the view
            // model is reached through this.aging below.
            var (kpiRow, aging, forecastMonths, forecastDiag) = await Telbevex.Desktop.Tools.AE.LoadOpsDashboardAsync(
                tableRef, teamID);

            kpis.Apply(kpiRow);
            this.aging.Apply(aging);
            forecast.Apply(forecastMonths, forecastDiag);
            // HasData follows only the KPI total, so a scope with zero activities shows the
            // no-data state even if aging or forecast rows came back.
            HasData = kpis.TotalActivities > 0;
            LastRefreshedDisplay = $"Refreshed at {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception e)
        {
            // Hides the dashboard content on any failure. Child view models that were already
            // filled before the exception keep the values they were given.
            HasData = false;
            Display.Notify("Operations dashboard error", e.Message, Telbevex.WpfInterop.Display2.Category.Error);
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }

    // Clone the dashboard's scope, swap in the context-specific filter, and open it in a
    // spreadsheet window.
    public async Task OpenSpreadsheetForContextAsync(string contextKey)
    {
        if (string.IsNullOrEmpty(contextKey)) return;
        // Null until a Refresh has stored a subset, and also after a Refresh whose helper returned
        // none.
        if (subset == null)
        {
            Display.Notify("Open Spreadsheet unavailable", "The Operations dashboard has not finished loading.", Telbevex.WpfInterop.Display2.Category.Error);
            return;
        }

        try
        {
            var s = subset.ClonePartial();

            // With no existing filter, a new one starts with an empty visible-states list. An
            // existing filter keeps its other settings, and the Total case changes only its
            // category.
            var f = s.filter ?? new PivotTreeFilter
            {
                VisibleActivityStates = new List<int>()
            };

            // The aging keys map to overdue-day ranges 1-7, 8-30 and 31-90, plus 91 with an empty
            // second parameter. These match the bucket indexes 1 to 4 that the dashboard control
            // turns into keys.
            switch (contextKey)
            {
                case "Total":
                    f.Category = PivotTreeFilter.Categories.All;
                    break;
                case "Overdue":
                    f.Category = PivotTreeFilter.Categories.OverdueByDays;
                    f.param1 = "1";
                    f.param2 = "";
                    break;
                case "AtRisk":
                    f.Category = PivotTreeFilter.Categories.DueInDays;
                    f.param1 = "-7";
                    f.param2 = "";
                    break;
                case "Flagged":
                    f.Category = PivotTreeFilter.Categories.All;
                    // Flagged keeps the All category and instead replaces the visible activity
                    // states with this fixed list.
                    f.VisibleActivityStates = new List<int> { 4, 5, 8, 15 };
                    f.param1 = "";
                    f.param2 = "";
                    break;
                case "Aging_1_7":
                    f.Category = PivotTreeFilter.Categories.OverdueByDays;
                    f.param1 = "1"; f.param2 = "7";
                    break;
                case "Aging_8_30":
                    f.Category = PivotTreeFilter.Categories.OverdueByDays;
                    f.param1 = "8"; f.param2 = "30";
                    break;
                case "Aging_31_90":
                    f.Category = PivotTreeFilter.Categories.OverdueByDays;
                    f.param1 = "31"; f.param2 = "90";
                    break;
                case "Aging_90Plus":
                    f.Category = PivotTreeFilter.Categories.OverdueByDays;
                    f.param1 = "91"; f.param2 = "";
                    break;
                // An unrecognized key returns without opening anything and without notifying.
                default:
                    return;
            }

            // The filter is applied only after the switch has set every field for the chosen key.
            s.ApplyCustomFilter(f);
            await OpenSpreadsheet.Go(s, SwitchMainTab: true);
        }
        catch (Exception e)
        {
            Display.Notify("Open Spreadsheet failed", e.Message, Telbevex.WpfInterop.Display2.Category.Error);
        }
    }
}
