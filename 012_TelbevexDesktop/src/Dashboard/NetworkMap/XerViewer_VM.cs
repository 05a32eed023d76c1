using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using Telbevex.Base.ViewModels;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.Objects;
using Telbevex.Desktop.WBS;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// One-screen viewmodel for a single Xer file — import summary, the findings list (severity-ranked),
/// WBS tree, the activity list and the relationship list. It reads the finished XerSchedule for the
/// views rather than re-indexing the document's tables; the raw XerDocument is only kept for the
/// progress export, which patches it.
///
/// Also holds the compare (Xer vs a network map) and the progress export (work-package rollups written
/// back into the Xer), each with its own result collections.
/// </summary>
public sealed class XerViewer_VM : Base_VM
{
    private readonly XerDocument _document;
    private readonly XerSchedule _schedule;
    private readonly XerHeader? _header;
    private readonly NetworkMap_VM? _networkVm;
    private XerCompareResult? _lastCompare;
    private XerProgressExportResult? _lastProgress;

    public XerViewer_VM(XerDocument document, XerSchedule schedule, XerHeader? header, string fileName, NetworkMap_VM? networkVm)
    {
        this._document = document;
        this._schedule = schedule;
        this._header = header;
        this._networkVm = networkVm;
        FileName = fileName;

        // Keep the master list for the "filter by WBS" tree-selection below.
        _allActivities = schedule.Activities.Select(a => new ActivityRow(
            a.WbsId, a.TaskCode ?? "", a.Name ?? "", TypeText(a.Type), StatusText(a.Status),
            D(a.PlannedStart), D(a.PlannedFinish), D(a.ActualStart), D(a.ActualFinish),
            N(a.PlannedDurationDays), a.PercentComplete is not null ? a.PercentComplete.Value.ToString("0.#", CultureInfo.InvariantCulture) + "%" : "")).ToList();
        // This is a separate collection from _allActivities, so filtering it never shrinks the
        // master list.
        Activities = new ObservableCollection<ActivityRow>(_allActivities);

        // Relationships — resolve a name for each end off the activity list (code first, name second).
        var nameById = schedule.Activities.ToDictionary(a => a.TaskId, a => a.Name ?? "");
        // An end whose task id is not in the activity list gets an empty name, but its code is
        // still shown.
        Relationships = schedule.Relationships.Select(r => new RelationshipRow(
            r.PredecessorCode ?? "", nameById.GetValueOrDefault(r.PredecessorTaskId, ""),
            r.Type.ToString(), N(r.LagDays),
            r.SuccessorCode ?? "", nameById.GetValueOrDefault(r.SuccessorTaskId, ""))).ToList();

        // Findings are ranked by severity (errors first) for display.
        Findings = schedule.Findings.Select(f => new FindingRow(
            f.Severity == XerFindingSeverity.Error ? 0 : f.Severity == XerFindingSeverity.Warning ? 1 : 2,
            f.Severity.ToString(), f.Code, f.Message, f.Context))
            .OrderBy(f => f.Rank).ToList();
        // Counts over the same data the list binds to, so the header chips can't drift out of step with it.
        ErrorCount = Findings.Count(f => f.Rank == 0);
        // These counts come from the ranks, so any severity other than Error or Warning lands in
        // InfoCount.
        WarningCount = Findings.Count(f => f.Rank == 1);
        InfoCount = Findings.Count(f => f.Rank == 2);
    }

    public string? FileName { get; }

    // ---- summary (read straight off the parsed model — no extra bookkeeping) ----
    public string ProjectName => _schedule.Project.ShortName ?? "(no project header)";
    /// <summary>
    /// With no data date in the project, a fixed text is shown instead.
    /// </summary>
    public string DataDateText => _schedule.Project.DataDate is { } d ? $"Data date {d:ddd d MMM yyyy}" : "No data date";
    /// <summary>
    /// A missing header version shows as "?". The export date part is omitted when there is none.
    /// </summary>
    public string VersionText => $"XER {_header?.Version ?? "?"}" + (_header?.ExportDate is { } ed ? $" · exported {ed:d MMM yyyy}" : "");
    public string CountsText => $"{_schedule.WbsById.Count} WBS · {_schedule.Activities.Count} activities · {_schedule.Relationships.Count} relationships";

    public int ErrorCount { get; }
    public int WarningCount { get; }
    public int InfoCount { get; }
    public string FindingCountsText => $"{ErrorCount} errors · {WarningCount} warnings · {InfoCount} info";

    // ---- WBS + activities (drillable) ----
    public IReadOnlyList<XerWbsNode> WbsRoots => _schedule.WbsRoots;
    public ObservableCollection<ActivityRow> Activities { get; }
    string _filterText = "All activities";
    /// <summary>Shown above the activity list so it's obvious the list is filtered / what it says.</summary>
    public string FilterText { get => _filterText; private set { _filterText = value; RaisePropertyChanged(nameof(FilterText)); } }

    readonly List<ActivityRow> _allActivities;

    // ---- Relationships + findings ----
    public IReadOnlyList<RelationshipRow> Relationships { get; }

    public IReadOnlyList<FindingRow> Findings { get; }

    /// <summary>Populates <see cref="CompareMaps"/> with the network view's loaded maps plus every map found walking the saved
    /// map tree (loading the tree and any unloaded groups on demand). A no-op without a network view model.</summary>
    public Task LoadCompareMapsAsync() => _loadCompareMaps = LoadCompareMapsCoreAsync();

    /// <summary>
    /// Holds the task from the most recent load call. Each call replaces it.
    /// </summary>
    private Task _loadCompareMaps = Task.CompletedTask;

    /// <summary>Re-runs the whole load — clears <see cref="CompareMaps"/> first, so it's safe to call again to recover or to refresh.</summary>
    public Task ReloadCompareMapsAsync() => LoadCompareMapsAsync();

    private async Task LoadCompareMapsCoreAsync()
    {
        if (_networkVm is null)
            return;

        // Clearing first means a repeat load rebuilds the list instead of appending duplicates to
        // it.
        CompareMaps.Clear();
        foreach (var m in _networkVm.Maps)
            CompareMaps.Add(m);

        MapTreeNode_VM? root = _networkVm.MapTreeCore?.SavedRootNode;
        if (root is null)
        {
            try
            {
                // The saved tree is loaded only when no saved root exists yet. A failure here is
                // swallowed and the root is read again below.
                await _networkVm.LoadSavedMapsAsync();
            }
            catch
            {
            }
            // If the root is still missing after the load attempt, CompareMaps keeps only the maps
            // that were already loaded.
            root = _networkVm.MapTreeCore?.SavedRootNode;
        }
        if (root is null)
            return;

        var queue = new Queue<MapTreeNode_VM>();
        queue.Enqueue(root);
        var guard = 0;
        // The walk stops after 1000 dequeued nodes. In a larger saved tree, any maps beyond that
        // point are left out of CompareMaps.
        while (queue.Count > 0 && guard++ < 1000)
        {
            var n = queue.Dequeue();
            if (n.IsGroup)
            {
                GenericNode_VM node = n;
                if (node.Children.Count == 0)
                {
                    try
                    {
                        // Children are loaded only for a group that has none yet. If the load
                        // throws, the group stays empty and the walk moves on to the rest of the
                        // queue.
                        await node.LoadChildren(_networkVm.MapTreeCore, Application.Current.Dispatcher);
                    }
                    catch
                    {
                    }
                }
                foreach (var child in node.Children.OfType<MapTreeNode_VM>())
                    queue.Enqueue(child);
            }
            else if (n.IsLeaf)
            {
                var map = n.Map;
                // Maps already taken from the network view's loaded list, or reached twice through
                // the tree, are added only once.
                if (map is not null && !CompareMaps.Contains(map))
                    CompareMaps.Add(map);
            }
        }
    }

    // ============================= Compare =============================

    /// <summary>The maps the compare source can pick from (see <see cref="LoadCompareMapsAsync"/>). Bound by the compare
    /// panel's ComboBox. Stays empty without a network view model.</summary>
    public ObservableCollection<MapItem_VM> CompareMaps { get; } = new();

    public ObservableCollection<CompareRow> Matched { get; } = new();
    public ObservableCollection<ActivityRow> UnmatchedP6 { get; } = new();
    public ObservableCollection<string> UnmatchedAe { get; } = new();

    public bool HasCompareResult => _lastCompare != null;

    /// <summary>Plans <paramref name="map"/>'s derived windows (loading the map on demand if not already loaded) and compares
    /// them to the parsed schedule, keyed on the P6 Activity ID found in the node or work-package title. Returns a status
    /// message for the Compare tab.</summary>
    public async Task<string> RunCompareAsync(MapItem_VM map, DateTime anchor, double daysPerActivity)
    {
        // The map is loaded if needed before its derived plan is built.
        await _networkVm!.EnsureHydratedAsync(map);

        // Derived windows for the chosen map, laid out from the anchor date.
        var plan = await _networkVm!.BuildDeriveSchedulePlanAsync(anchor, daysPerActivity, null, default, map);
        // A planning error is returned as the status message, and the previous compare result and
        // lists are left untouched.
        if (!string.IsNullOrEmpty(plan.Error))
            return plan.Error!;
        if (plan.Rows.Count == 0)
            return "The map produced no derived windows.";

        // Match key: a known task code in the node title, else in the work-package name, else the node title itself.
        var codes = _schedule.Activities
            .Where(a => !string.IsNullOrEmpty(a.TaskCode))
            .Select(a => a.TaskCode!)
            .ToHashSet(StringComparer.Ordinal);

        // Each derived row gets a key. A known task code found in the node title wins, then one
        // found in the work-package name. Only then is the raw node title used. For example, with
        // "A1010" in the code set, a title "A1010 Pour slab" keys as "A1010".
        var aeItems = plan.Rows
            .Select(r => new AeScheduleItem(
                XerCompare.ExtractMatchKey(r.NodeTitle, codes) ?? XerCompare.ExtractMatchKey(r.WpName, codes) ?? r.NodeTitle,
                r.NodeTitle, r.Start, r.Finish, r.IsCritical))
            .ToList();

        // The result is stored before the lists are rebuilt, so HasCompareResult and the CSV
        // export reflect this run.
        _lastCompare = XerCompare.Run(_schedule, aeItems);
        RaisePropertyChanged(nameof(HasCompareResult));

        Matched.Clear();
        foreach (var m in _lastCompare.Matched)
            Matched.Add(new CompareRow(m.Key, m.Xer.Name ?? "", Window(m.Xer.PlannedStart, m.Xer.PlannedFinish),
                m.Ae.Title, Window(m.Ae.Start, m.Ae.Finish),
                Signed(m.DeltaStartDays), Signed(m.DeltaFinishDays), Crit(m.Xer.IsCritical), Crit(m.Ae.IsCritical),
                m.CriticalMismatch == true));

        UnmatchedP6.Clear();
        // Unmatched activities with no task code are shown as "#" followed by their task id, so
        // they still have a visible key.
        foreach (var a in _lastCompare.UnmatchedXer)
            UnmatchedP6.Add(new ActivityRow(a.WbsId, a.TaskCode ?? $"#{a.TaskId}", a.Name ?? "", TypeText(a.Type), StatusText(a.Status),
                D(a.PlannedStart), D(a.PlannedFinish), "", "", N(a.PlannedDurationDays), ""));

        UnmatchedAe.Clear();
        foreach (var ae in _lastCompare.UnmatchedAe)
            UnmatchedAe.Add($"{ae.Key}  ·  {ae.Title}  ·  {Window(ae.Start, ae.Finish)}");

        // The mismatch count covers only matched rows. It is added to the message only when it is
        // non-zero.
        var mismatches = Matched.Count(c => c.CriticalMismatch);
        return $"{Matched.Count} matched · {UnmatchedP6.Count} P6-only · {UnmatchedAe.Count} AE-only" +
               (mismatches > 0 ? $" · {mismatches} critical-flag mismatch(es)" : "") +
               " — matched on P6 Activity ID (task_code) found in the group/WP title.";
    }

    /// <summary>The full compare result as CSV text, or null when there isn't one yet — for the window to write to disk.</summary>
    public string? CompareCsv() => _lastCompare?.ToCsv();

    // ============================= Progress export =============================

    public ObservableCollection<ProgressRow> Progress { get; } = new();
    public ObservableCollection<string> ProgressUnmatchedP6 { get; } = new();
    public ObservableCollection<string> ProgressUnmatchedAe { get; } = new();

    public bool HasProgressResult => _lastProgress != null;

    /// <summary>Reads the project's work packages and their rollups, turns them into progress with the project's (or the
    /// default) weights and patches the Xer with it, data-dated today. Returns a status message.</summary>
    public async Task<string> ComputeProgressAsync(Action<string>? busyStatus = null)
    {
        busyStatus?.Invoke("Reading the project's WBS schedule…");
        // Without a current project the id falls back to 0.
        var projectId = GeneralContext.projAE?.id ?? 0;
        var wbs = await Tools.AE.GetWbsFolderChildrenAsync(projectId, true, true, null);
        // Work packages without a task code are dropped, since the task code is the only link to a
        // schedule activity.
        var workPackages = (wbs?.WorkPackages ?? new List<WorkPackage>())
            .Where(w => !string.IsNullOrEmpty(w.TaskCode))
            .ToList();

        var weights = GeneralContext.proj?.P6ProgressWeights ?? ProgressWeights.Default;
        var customWeights = GeneralContext.proj?.HasCustomP6ProgressWeights ?? false;

        var progress = new List<WorkPackageProgress>();
        foreach (var wp in workPackages)
        {
            // This loop runs only when wbs is non-null, because a null wbs gives an empty list. A
            // work package with no rollup entry leaves rollup null for the factory.
            wbs!.RollupByWorkPackageId.TryGetValue(wp.id, out var rollup);
            progress.Add(WorkPackageProgressFactory.FromRollup(wp, rollup, weights));
        }

        busyStatus?.Invoke("Patching the XER…");
        // The patch is applied to the document held since construction, with the current local
        // time as the data date.
        _lastProgress = XerProgressExport.Apply(_document, progress, DateTime.Now, null);
        RaisePropertyChanged(nameof(HasProgressResult));

        Progress.Clear();
        // The rows, P6-only and AE-only lists are all rebuilt from the latest result, so they
        // never mix two runs.
        foreach (var row in _lastProgress.Rows)
            Progress.Add(new ProgressRow(row.TaskCode, row.TaskName ?? "", row.Approved, row.Total,
                row.Percent.ToString("0.#", CultureInfo.InvariantCulture) + "%", row.Status.ToString(),
                D(row.ActualStart), D(row.ActualFinish)));

        ProgressUnmatchedP6.Clear();
        foreach (var code in _lastProgress.UnmatchedP6)
            ProgressUnmatchedP6.Add(code);

        ProgressUnmatchedAe.Clear();
        foreach (var code in _lastProgress.UnmatchedAe)
            ProgressUnmatchedAe.Add(code);

        var weightsText = customWeights ? "weights: project" : "weights: default";
        return $"{_lastProgress.Matched.Count} matched · {_lastProgress.UnmatchedP6.Count} P6-only · {_lastProgress.UnmatchedAe.Count} AE-only · data date {DateTime.Now:d MMM yyyy} · {weightsText}";
    }

    /// <summary>The patched Xer as text, or null when there's no progress result yet.</summary>
    public string? ProgressXerText() => _lastProgress is not null ? XerWriter.Write(_lastProgress.Document) : null;

    /// <summary>The progress result as CSV text, or null when there isn't one yet.</summary>
    public string? ProgressCsv() => _lastProgress is not null ? XerProgressExport.ToCsv(_lastProgress) : null;

    /// <summary>
    /// Returns null until a progress result exists.
    /// </summary>
    public IReadOnlyList<XerProgressRow>? ProgressRowsForSpreadsheet() => _lastProgress?.Rows;

    /// <summary>
    /// The invariant culture keeps the dates, and the CSV and XER text built alongside them, the
    /// same on every machine locale.
    /// </summary>
    static string D(DateTime? d) => d.HasValue ? d.Value.ToString("d MMM yyyy", CultureInfo.InvariantCulture) : "";
    static string N(double? v) => v.HasValue ? v.Value.ToString("0.##", CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// An empty string appears only when both dates are missing. With one side null, that side is
    /// blank around the arrow.
    /// </summary>
    static string Window(DateTime? s, DateTime? f) =>
        (s is null && f is null) ? "" : (D(s) + " → " + D(f));
    /// <summary>
    /// A positive value gets a leading "+", so 2.5 shows as "+2.5" and -1 shows as "-1". Zero shows
    /// as "0" with no sign, and null shows as empty.
    /// </summary>
    static string Signed(double? v) => v is null ? "" : (v > 0 ? "+" : "") + v.Value.ToString("0.##", CultureInfo.InvariantCulture);
    /// <summary>
    /// Null means the flag is unknown and shows "?". False shows a dash.
    /// </summary>
    static string Crit(bool? c) => c is null ? "?" : (c.Value ? "critical" : "—");

    static string TypeText(XerActivityType t) => t switch
    {
        XerActivityType.Task => "Task",
        XerActivityType.StartMilestone => "Milestone (start)",
        XerActivityType.FinishMilestone => "Milestone (finish)",
        XerActivityType.LevelOfEffort => "Level of effort",
        XerActivityType.ResourceDependent => "Resource dependent",
        XerActivityType.WbsSummary => "WBS summary",
        _ => "Unknown"
    };
    static string StatusText(XerActivityStatus s) => s switch
    {
        XerActivityStatus.NotStarted => "Not started",
        XerActivityStatus.InProgress => "In progress",
        XerActivityStatus.Completed => "Completed",
        _ => "Unknown"
    };
    /// <summary>Drill into one WBS node: shows every activity whose WbsID is at or below it in the tree
    /// (anywhere in its subtree — own activities and deeper descendants alike), or every activity again
    /// when <paramref name="node"/> is null (deselect).
    /// We filter the already-built <see cref="_allActivities"/> rather than keeping the original
    /// XerActivity around per row — the row strings are already the exact text this UI shows.</summary>
    public void FilterByWbs(XerWbsNode? node)
    {
        // The view is cleared and refilled in place, so bindings to Activities stay attached.
        Activities.Clear();

        if (node is null)
        {
            foreach (var a in _allActivities)
                Activities.Add(a);

            FilterText = "All activities";
            return;
        }

        var ids = new HashSet<int>();
        var stack = new Stack<XerWbsNode>();
        stack.Push(node);
        while (stack.Count > 0)
        {
            var cur = stack.Pop();
            if (!ids.Add(cur.WbsId)) continue;  // guard against a malformed tree visiting a node twice
            foreach (var child in cur.Children)
                stack.Push(child);
        }

        // Activities without a WbsId appear only in the unfiltered view.
        foreach (var a in _allActivities.Where(a => a.WbsId is { } w && ids.Contains(w)))
            Activities.Add(a);

        // The label uses the node's Name, then its ShortName, then the numeric WbsId.
        FilterText = $"{node.Name ?? node.ShortName ?? node.WbsId.ToString(CultureInfo.InvariantCulture)} — {Activities.Count} activities";
    }

    public sealed record ActivityRow(int? WbsId, string TaskCode, string Name, string Type, string Status,
        string PlannedStart, string PlannedFinish, string ActualStart, string ActualFinish,
        string DurationDays, string PercentComplete);

    // Relationship rows off XerSchedule.Relationships — predecessor/successor code first, name second,
    // resolved against the same name index the activity list uses.
    public sealed record RelationshipRow(string PredecessorCode, string PredecessorName, string Type,
        string LagDays, string SuccessorCode, string SuccessorName);

    public sealed record FindingRow(int Rank, string Severity, string Code, string Message, string? Context);

    public sealed record CompareRow(string Key, string P6Name, string P6Window, string AeTitle, string AeWindow,
        string DeltaStart, string DeltaFinish, string P6Critical, string AeCritical, bool CriticalMismatch);

    public sealed record ProgressRow(string ActivityId, string P6Name, int Approved, int Total, string Percent,
        string Status, string ActualStart, string ActualFinish);
}
