/*
 * Fetches and charts how long each activity of a saved scope spent in each activity state.
 * LoadAsync runs the timeline tool for the scope id and the subset's temp table, using this view
 * model as the busy indicator. It then passes the rows and the grouped activity states to ChartVM,
 * and sets a status message when the chart has nothing to show.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.Dashboard;
using Telbevex.L4.Toolbox.AE.Tools.Reports;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Charts;

namespace Telbevex.Desktop.ScopesAndReports.Reports;

public class ActivityStateTimelineWindow_VM : Base_VM
{
    private readonly SavedScope _savedScope;
    private readonly string _scopeName;
    private readonly ActivitySubsetDefinition_VM _subset;

    public ActivityStateTimelineWindow_VM(SavedScope savedScope, string scopeName, ActivitySubsetDefinition_VM subset)
    {
        _savedScope = savedScope;
        _scopeName = scopeName;
        _subset = subset;
        ChartVM = new ActivityStateTimeline_VM();
    }

    public ActivityStateTimeline_VM ChartVM { get; }

    public string WindowTitle => $"Activity State Timeline — {_scopeName}";

    /// <summary>
    /// An id of zero or below is sent as 0.
    /// </summary>
    private int ScopeId => _savedScope.id > 0 ? _savedScope.id : 0;

    public async Task LoadAsync()
    {
        var result = await GeneralContext.Tools.Execute<ActivityStateTimelineInput, List<ActivityStateTimelineRow>>(
            new ActivityStateTimelineTool(),
            new ActivityStateTimelineInput(ScopeId, _subset.TempTableRef),
            busy: this
        );

        // On a failed call the chart stays empty and no status text is set here.
        if (!result.Success)
            return;

        ChartVM.LoadChart(result.Value, App.CurrentScopeContainer.GroupedActivityStates);

        // HasData is read only after LoadChart, so this reflects the rows just loaded.
        if (!ChartVM.HasData)
            ChartVM.StatusText = "No activity history found for this scope.";
    }
}
