/*
 * Backs the quick-search panel: Go checks the search text, resets the result groups, then awaits
 * the activity search and, when external search is enabled, a second search. That second search
 * either queries Kedge layers by title when the current project has dad disabled, or runs the dad
 * quick-search tool and splits its hits into component, connector and saved-layout lists. Each
 * search fills observable collections, Has* flags and a timed status string for the view to bind
 * to. Go must run before each search, since it clears the earlier results. OpenAESpreadsheet and
 * ExportToExcel reuse the current text and results.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using Telbevex.Api.ActivityExchange;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Base.ViewModels.Search;
using Telbevex.Desktop.GeneralControls.ActivityListView;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Search;
using Telbevex.WpfInterop;
using Material.Icons;

namespace Telbevex.Desktop.GeneralControls.QuickSearch;

public class QuickSearch_VM : Base_VM
{
    /// <summary>
    /// Starts true; Go sets it false once a non-empty search begins, and nothing in this class sets
    /// it back.
    /// </summary>
    private bool _ShowEmptyState = true;
 
    private string? _SearchText;
    public string? SearchText
    {
        get => _SearchText;
        set { _SearchText = value; RaisePropertyChanged(nameof(SearchText)); }
    }

    public bool ShowEmptyState
    {
        get => _ShowEmptyState;
        set { _ShowEmptyState = value; RaisePropertyChanged(nameof(ShowEmptyState)); }
    }

    /// <summary>
    /// The constructor sets this to true; Go reads it after the activity search to decide whether
    /// SearchExternal runs at all.
    /// </summary>
    public bool IsExternalSearchEnabled { get; set; }

    
    private bool _HasSavedLayoutResults = false;
    public bool HasSavedLayoutResults
    {
        get => _HasSavedLayoutResults;
        set { _HasSavedLayoutResults = value; RaisePropertyChanged(nameof(HasSavedLayoutResults)); }
    }

    private string? _SavedLayoutItemResultString = null;
    public string? SavedLayoutItemResultString
    {
        get => _SavedLayoutItemResultString;
        set { _SavedLayoutItemResultString = value; RaisePropertyChanged(nameof(SavedLayoutItemResultString)); }
    }

    /// <summary>
    /// Filled only on the dad path of SearchExternal, with hits whose C is the saved-layout
    /// registry value; Go clears it before each search.
    /// </summary>
    public ObservableCollection<XObj> SavedLayoutItems { get; set; } = [];
    
    /// <summary>
    /// SearchExternal only appends to these lists, so the clearing in Go is what stops results from
    /// one search stacking onto the next.
    /// </summary>
    public ObservableCollection<ActivityListItem_VM> ActivityResults { get; set; }
    public ObservableCollection<XObj> ExternalComponentResults { get; set; }
    public ObservableCollection<XObj> ExternalConnectorResults { get; set; }

    // ----- Kedge results ------
    /// <summary>A Kedge search hit: just the id, title and type label the results view needs.</summary>
    public sealed class KedgeResultRow
    {
        public int id { get; init; }
        public string D { get; init; } = string.Empty;
        public string TypeLabel { get; init; } = string.Empty;
    }
    /// <summary>
    /// Filled only by SearchKedgeThings, which runs instead of the dad search when the current
    /// project has dad disabled.
    /// </summary>
    public ObservableCollection<KedgeResultRow> KedgeResults { get; set; } = new();

    private bool _HasKedgeResults = false;
    public bool HasKedgeResults
    {
        get => _HasKedgeResults;
        set { _HasKedgeResults = value; RaisePropertyChanged(nameof(HasKedgeResults)); }
    }

    private string? _KedgeQueryResultString = null;
    public string? KedgeQueryResultString
    {
        get => _KedgeQueryResultString;
        set { _KedgeQueryResultString = value; RaisePropertyChanged(nameof(KedgeQueryResultString)); }
    }

    private bool _HasActivityResults = false;
    public bool HasActivityResults
    {
        get => _HasActivityResults;
        set { _HasActivityResults = value; RaisePropertyChanged(nameof(HasActivityResults)); }
    }

    private bool _ShowActivityResults = false;
    public bool ShowActivityResults
    {
        get => _ShowActivityResults;
        set { _ShowActivityResults = value; RaisePropertyChanged(nameof(ShowActivityResults)); }
    }

    private string? _ActivityQueryResultString = null;
    public string? ActivityQueryResultString
    {
        get => _ActivityQueryResultString;
        set { _ActivityQueryResultString = value; RaisePropertyChanged(nameof(ActivityQueryResultString)); }
    }

    private string? _ComponentQueryResultString = null;
    public string? ComponentQueryResultString
    {
        get => _ComponentQueryResultString;
        set { _ComponentQueryResultString = value; RaisePropertyChanged(nameof(ComponentQueryResultString)); }
    }

    private string? _ConnectorQueryResultString = null;
    public string? ConnectorQueryResultString
    {
        get => _ConnectorQueryResultString;
        set { _ConnectorQueryResultString = value; RaisePropertyChanged(nameof(ConnectorQueryResultString)); }
    }

    private bool _HasComponentResults = false;
    public bool HasComponentResults
    {
        get => _HasComponentResults;
        set { _HasComponentResults = value; RaisePropertyChanged(nameof(HasComponentResults)); }
    }

    private bool _HasConnectorResults = false;
    public bool HasConnectorResults
    {
        get => _HasConnectorResults;
        set { _HasConnectorResults = value; RaisePropertyChanged(nameof(HasConnectorResults)); }
    }

    /// <summary>
    /// Holds the deduplicated activity count as text, written after each activity search that
    /// returns hits.
    /// </summary>
    private string? _OverFlowDescription;

    public string? OverFlowDescription
    {
        get => _OverFlowDescription;
        set { _OverFlowDescription = value; RaisePropertyChanged(nameof(OverFlowDescription)); }
    }

    /// <summary>
    /// This default stays in place until the first activity search with hits replaces it through
    /// RecentActivityRules.OpenInSpreadsheetTip.
    /// </summary>
    public string? _OverFlowTooltip = "Open activities in the spreadsheet";

    public string? OverFlowTooltip
    {
        get => _OverFlowTooltip;
        set { _OverFlowTooltip = value; RaisePropertyChanged(nameof(OverFlowTooltip)); }
    }


    /// <summary>
    /// One CachedImages instance is handed to every ActivityListItem_VM that SearchAE builds, so
    /// rows from all searches share it.
    /// </summary>
    private CachedImages _ci;


    public QuickSearch_VM()
    {
        
        IsExternalSearchEnabled = true;
        _ci = new();

        ActivityResults = new ObservableCollection<ActivityListItem_VM>();
        ExternalComponentResults = new ObservableCollection<XObj>();
        ExternalConnectorResults = new ObservableCollection<XObj>();
        
        // The panel starts out not busy, and the progress header is set once here for every later
        // search.
        Update_Busy_Status(false);
        ProgressHeader = "Searching";
    }

    public async Task Go()
    {
        try
        {
            // Busy status is set before the empty-text check, and the finally block still clears
            // it when that early return is taken.
            Update_Busy_Status(true, $"Searching for '{SearchText}', please wait...");
            if (SearchText == null || SearchText.Length == 0)
            {
                return;
            }
            // Only the external and Kedge groups are reset here; SearchAE resets the activity
            // flags and list itself.
            ShowEmptyState = false;
            ActivityResults.Clear();
            ExternalComponentResults.Clear();
            ExternalConnectorResults.Clear();
            SavedLayoutItems.Clear();
            KedgeResults.Clear();
            HasKedgeResults = false;
            HasComponentResults = false;
            HasConnectorResults = false;
            HasSavedLayoutResults = false;
            ComponentQueryResultString = null;
            ConnectorQueryResultString = null;
            SavedLayoutItemResultString = null;
            KedgeQueryResultString = null;
            // The activity search catches its own errors, so the external search still runs after
            // it. A failing tool call in SearchExternal throws into the catch below, and the
            // activity results already shown stay visible.
            await SearchAE();

            if (IsExternalSearchEnabled == true)
            {
                await SearchExternal();
            }
        }
        catch (Exception oops)
        {
            Globals.Display.Notify_Error("Search error. " + oops.Message, oops);
        }
        finally
        {
            Update_Busy_Status(false);    
        }
    }

    private async Task SearchAE()
    {
        HasActivityResults = false;
        ShowActivityResults = false;

        ActivityResults.Clear();

        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();
        
        string? searchFailure = null;
        try
        {
            // Each id is kept once, in first-seen order: ids 5, 7, 5 give two rows, for 5 and 7.
            List<int> procesed_ids = new();
            int scope_id = 0;
            // scope_id stays 0 unless the current project-or-team object's A is Team, in which
            // case that object's id scopes the search.
            if (App.Proj_or_TeamAE().A == ObjTypes.Team) // team scope
            {
                scope_id = App.Proj_or_TeamAE().id;
            }
            // Session text search, capped at 101 results; the count comes back as Item2.
            var query_activities_output = await Tools.AE.SearchActivitiesAsync(
                scope_id, App.CurrentScopeContainer.CurrentPivotTreeFilter.VisibleActivityStates,
                SearchText, 101);

            // When the output is null or its count is zero, the finally block still writes a
            // status line with 0 activities and shows the section, while HasActivityResults stays
            // false.
            if (query_activities_output == null || query_activities_output.Item2 == 0)
            {
                // Stop ticker, skip rest of search
                return;
            }

            var list_of_activities = query_activities_output.Item1;

            // Process each AR object as it comes in and add to our UI only results
            foreach (ActivityInstance instance in list_of_activities)
            {
                if (procesed_ids.Contains(instance.id) == false)
                {
                    procesed_ids.Add(instance.id);
                     
                    // Add new item to our results list
                    ActivityResults.Add(new ActivityListItem_VM(instance, default, _ci));
                }
            }
            // With 101 unique hits, the description becomes "101" and the tooltip is built from
            // that same count.
            OverFlowDescription = $"{ActivityResults.Count}";
            OverFlowTooltip = RecentActivityRules.OpenInSpreadsheetTip(ActivityResults.Count);
            HasActivityResults = true;
        }
        catch (Exception oops)
        {
            // The error is reported but not rethrown, so Go goes on to the external search.
            searchFailure = oops.Message;
            Globals.Display.Notify_Error("Error displaying activity results. " + oops.Message, oops);
        }
        finally
        {
            // A failed query never reads as a zero-result success.
            ActivityQueryResultString = searchFailure == null
                ? $"Search query for '{SearchText}' took {stopWatch.ElapsedMilliseconds} ms and returned {ActivityResults.Count} activities."
                : $"Search query for '{SearchText}' FAILED after {stopWatch.ElapsedMilliseconds} ms — {searchFailure}";
            ShowActivityResults = true;
        }
    }

    /// <summary>Searches the Kedge things (activities, events and the schema's
    /// first-class types) by title, one object query per layer.</summary>
    private async Task SearchKedgeThings(int maxResultCount, Stopwatch stopWatch)
    {
        // With no scope container or schema, the Empty schema is used and only layers 1 and 2 are
        // queried.
        var schema = App.CurrentScopeContainer?.CurrentKedgeSchema
            ?? Telbevex.Base.Kedge.KedgeSchema.Empty;
        // Layers 1 and 2 are always searched; first-class things with A values 2, 5, 5 and 0
        // extend the list to 1, 2, 5.
        var thingLayers = new List<int> { 1, 2 };
        // Distinct and skipping layers 1 and 2 stop a layer from being queried twice, and a > 0
        // drops unset layer values.
        thingLayers.AddRange(schema.Things
            .Where(t => t.IsFirstClass)
            .Select(t => t.A)
            .Distinct()
            .Where(a => a > 0 && a != 1 && a != 2));

        // One query per layer — the primitive tool takes a single layer.
        var all = new List<Obj>();
        foreach (int layer in thingLayers)
        {
            // Each call fetches the layer's objects without the search text, and matching happens
            // in memory below.
            var q = await GeneralContext.Tools.Execute(
                new QueryObjsTool(), new QueryObjsInput(layer, null, "d", false, null, ToolDbTarget.AE),
                null, false, true, false, default);
            // Nothing is added to KedgeResults until every layer has answered, so one failing
            // layer leaves the list empty and the exception reaches Go.
            if (!q.Success)
                throw new Exception(q.UserMessage ?? "Kedge thing query failed.");
            all.AddRange(q.Value ?? new List<Obj>());
        }

        // Filter to objects whose description contains the query, under the cap.
        foreach (var o in all.Where(o => o.D?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false).Take(maxResultCount))
        {
            KedgeResults.Add(new KedgeResultRow
            {
                id = o.id,
                D = o.D ?? $"#{o.id}",
                TypeLabel = Telbevex.Base.Kedge.KedgeProjection.TypeLabel(o, schema),
            });
        }
        HasKedgeResults = KedgeResults.Count > 0;
        // The stopwatch was started by SearchExternal, so this time covers every layer query plus
        // the filtering.
        KedgeQueryResultString = $"Search query for '{SearchText}' took {stopWatch.ElapsedMilliseconds} ms and returned {KedgeResults.Count} World objects.";
    }

    private async Task SearchExternal()
    {
        // SearchStoppedAtCap counts the raw result set before any grouping, and
        // TakeGroup counts only what each visible table keeps.
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();

        // When proj is null, this test is false and the dad quick-search runs.
        if (GeneralContext.proj != null && GeneralContext.proj.IsDadEnabled() == false)
        {
            // Without dad, search the Kedge things instead.
            await SearchKedgeThings(101, stopWatch);
            return;
        }

        // Searching ...
        AEToolResult<List<XObj>> output = await GeneralContext.Tools.Execute(new QuickSearchTool(), new QuickSearchInput(_SearchText, 2000),
            null, false, true, false, default);
        if (output.Success == false)
        {
            // The message falls back from the tool's user message to its call info, then to a
            // fixed text.
            throw new Exception(output.UserMessage ?? output.Callinfo?.ToString() ?? "dad quick-search failed.");
        }

        // Check results and display
        if (output.Value != null)
        {
            // ------------- Show Component results ----------------
            bool hitCap = QuickSearchCapRules.SearchStoppedAtCap(output.Value.Count);
            // Elapsed time is read once, before grouping, so all three status lines report the
            // same duration.
            var elapsedMs = stopWatch.ElapsedMilliseconds;

            // TakeGroup sets the take through out while the loop enumerates. StatusLine gets both
            // the shown count and that take.
            var componentTake = 0;
            // Hits with B equal to 9 become components, sorted by D. The three filters are
            // independent, so a hit whose C is the saved-layout value also appears under
            // components or connectors if its B is 9 or 10.
            foreach (XObj q in QuickSearchCapRules.TakeGroup(
                output.Value.Where(q => q.B == 9).OrderBy(x => x.D), out componentTake))
            {
                ExternalComponentResults.Add(q);
            }
            HasComponentResults = ExternalComponentResults.Count > 0;
            ComponentQueryResultString = QuickSearchCapRules.StatusLine(
                SearchText, elapsedMs, ExternalComponentResults.Count, componentTake, "components", hitCap);

            // ------------- Show Connector results ----------------
            var connectorTake = 0;
            // Hits with B equal to 10 become connectors, sorted by D, and their status line uses
            // their own count and take.
            foreach (XObj q in QuickSearchCapRules.TakeGroup(
                output.Value.Where(q => q.B == 10).OrderBy(x => x.D), out connectorTake))
            {
                ExternalConnectorResults.Add(q);
            }
            HasConnectorResults = ExternalConnectorResults.Count > 0;
            ConnectorQueryResultString = QuickSearchCapRules.StatusLine(
                SearchText, elapsedMs, ExternalConnectorResults.Count, connectorTake, "connectors", hitCap);

            // ------------- Show Saved Layout results ----------------
            var layoutTake = 0;
            // Saved layouts are picked by C, not B, and are likewise sorted by D before TakeGroup
            // limits them.
            foreach (XObj q in QuickSearchCapRules.TakeGroup(
                output.Value.Where(q => q.C == (int)Telbevex.D.RegC.file_regfile_gui).OrderBy(x => x.D), out layoutTake))
            {
                SavedLayoutItems.Add(q);
            }
            HasSavedLayoutResults = SavedLayoutItems.Count > 0;
            SavedLayoutItemResultString = QuickSearchCapRules.StatusLine(
                SearchText, elapsedMs, SavedLayoutItems.Count, layoutTake, "saved layouts", hitCap);
        }
    }

    /// <summary>
    /// SearchText is assumed set, as it is after a Go that searched. The visible activity states
    /// passed here are the same filter SearchAE used.
    /// </summary>
    public async Task OpenAESpreadsheet(SavedReport? savedReport = null)
    {
        await AppWorkflows.OpenSpreadsheet.Go_FromSearchResults(SearchText!, App.CurrentScopeContainer.CurrentPivotTreeFilter.VisibleActivityStates, savedReport);
    }

    /// <summary>
    /// source 1 exports activities, 2 components and 3 connectors. Any other value leaves the sheet
    /// empty, and it is still saved. There is no header row, so row 0 holds the first result.
    /// </summary>
    public void ExportToExcel(int source)
    {
        using (var workbook = new Telbevex.Desktop.Spreadsheet.XlsxWorkbook())
        {
            var worksheet = workbook.AddSheet("Export");
            int row = 0;

            switch (source)
            {
                case 1:
                    // Activity results
                    foreach (var activity in ActivityResults)
                    {
                        int col = 0;
                        worksheet.Set(row, col, activity.id);
                        col += 1;
                        worksheet.Set(row, col, activity.Name);
                        row++;
                    }
                    break;
                case 2:
                case 3:
                        // Only sources 2 and 3 reach this point, so target is always one of the
                        // two external lists.
                        ObservableCollection<Telbevex.Base.External.XObj>? target = null;
                        if (source == 2) target = ExternalComponentResults;
                        if (source == 3) target = ExternalConnectorResults;
                        foreach (var item in target)
                        {
                            int col = 0;
                            // Each row's columns are, in order: layer, description, id, location
                            // and type.
                            worksheet.Set(row, col, item.LayerString);
                            col += 1;
                            worksheet.Set(row, col, item.D);
                            col += 1;
                            worksheet.Set(row, col, item.id);
                            col += 1;
                            worksheet.Set(row, col, item.LocationString);
                            col += 1;
                            worksheet.Set(row, col, item.TypeString);
                            row++;
                        }
                    break;
            }

            // Save and show in Excel
            workbook.Save("", true);
        }
    }

}
