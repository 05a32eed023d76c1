/*
 * Turns compiled dependency networks into positioned boxes, lanes and edges for the network map
 * canvas, and fills in the validation summary that goes with them. BuildVisuals draws one box per
 * activity, grouped into discipline lanes. BuildSetVisuals draws one box per data set, using
 * synthetic ids in place of activity ids. Both clear and refill the shared Nodes, Edges and Lanes
 * collections and set the canvas size from NetworkLayout. RunValidation and RunSetValidation count
 * what is in those collections, so they belong after the matching build. The small helpers map
 * identities, state colours and subtitles, and guard against fetching the same breadcrumb or
 * activity title twice.
 */
using System.Collections.Concurrent;
using System.Windows.Media;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.DataLakeInterfaces;
using Telbevex.Desktop.WBS.Network;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Microsoft.Win32;
using Prism.Commands;
using static Telbevex.Base.Business.NetworkLayout;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Drives the network map panel: the diagram layout (discipline lanes or data-set boxes), state colouring,
/// the critical path and the validation summary.
/// </summary>
public sealed partial class NetworkMap_VM : Base_VM
{
    private static readonly string[] MapPalette = { "#0E7C86", "#3F51B5", "#E08A2B", "#8E44AD", "#00838F", "#5D4037", "#C2185B", "#558B2F" };
    /// <summary>
    /// Lanes take colours by index modulo the palette length, so a seventh discipline reuses the
    /// first colour.
    /// </summary>
    private static readonly string[] DisciplinePalette = { "#0E7C86", "#3F51B5", "#E08A2B", "#8E44AD", "#00838F", "#5D4037" };

    /// <summary>
    /// Copies each population entry into the compiler's activity type, with completion decided by
    /// IsCompleteState, so the compiler and the boxes agree on what counts as complete.
    /// </summary>
    private IReadOnlyDictionary<int, DependencyActivity> BuildCompilerPopulation() => _population.ToDictionary(
        kv => kv.Key,
        kv => new DependencyActivity(kv.Value.Id, kv.Value.Key, kv.Value.Order, kv.Value.IsMilestone, kv.Value.Title, IsCompleteState(kv.Value.State)));

    // ── Maps → compiler types ────────────────────────────────────────────────

    /// <summary>Identity that survives across maps: explicit set type, then a shared anchor, then title.</summary>
    private static string KeyOf(SelectorRef_VM n)
    {
        // Order of preference: a positive SourceObjId gives "type:12", else the first positive
        // saved scope id gives "scope:40", else the title; the prefixes keep a type id and a scope
        // id with the same number from matching.
        if (n.SourceObjId > 0) return $"type:{n.SourceObjId}";
        var anchor = n.SavedScopeIds.FirstOrDefault(s => s > 0);
        if (anchor > 0) return $"scope:{anchor}";
        return "name:" + n.Title;
    }

    private static DependencyMap ToDependencyMap(MapItem_VM map)
    {
        // Keyed by the view-model instance, so each linker below can be pointed at the
        // DependencyNode built for the same instance.
        var nodeByVm = map.Nodes.ToDictionary(n => n, n => new DependencyNode
        {
            Title = n.Title,
            Key = KeyOf(n),
            MemberIds = n.MemberIds.ToList()
        });
        // Linkers with a missing end, or an end that is not one of this map's nodes, are dropped
        // instead of failing on the dictionary lookup.
        return new DependencyMap
        {
            Name = map.Name,
            IsActive = map.IsActive,
            Nodes = nodeByVm.Values.ToList(),
            Linkers = map.Linkers
                .Where(l => l.Source != null && l.Target != null
                            && nodeByVm.ContainsKey(l.Source) && nodeByVm.ContainsKey(l.Target))
                .Select(l => new DependencyLinker
                {
                    Source = nodeByVm[l.Source!],
                    Target = nodeByVm[l.Target!],
                    Pattern = l.Pattern,
                    Edge = l.Edge,
                    LagDays = l.LagDays,
                    MatchKeyName = l.MatchKeyName
                })
                .ToList(),
            ExplicitEdges = map.ExplicitEdges.Select(e => (e.FromActivityId, e.ToActivityId)).ToList()
        };
    }

    private static string TintOf(string hex)
    {
        // Moves each channel 88% of the way to 255 and truncates, e.g. 0x0E (14) becomes 14 + 241
        // × 0.88 = 226.08, so 226 (0xE2); 255 stays 255. Alpha is ignored.
        static byte Mix(byte v) => (byte)(v + (255 - v) * 0.88); // 88% toward white for a soft lane wash
        try
        {
            // A string the converter cannot parse throws, and the catch turns that into a fixed
            // pale grey wash.
            var c = (Color)ColorConverter.ConvertFromString(hex);
            return $"#{Mix(c.R):X2}{Mix(c.G):X2}{Mix(c.B):X2}";
        }
        catch
        {
            return "#F5F7F8";
        }
    }

    /// <summary>Accent + icon from the live state look, falling back to fixed colours when that look is
    /// absent or lacks the state.</summary>
    private (string accent, string icon) StateStyle(int state)
    {
        // A live state look takes priority; without it only codes 2 and 7 get their own colours,
        // and every other state reads as not started.
        if (_liveStateLook != null && _liveStateLook.TryGetValue(state, out var look)) return look;
        return state switch
        {
            2 => ("#E08A2B", "ic_activity_orange.png"),   // in progress
            7 => ("#2E7D52", "ic_activity_green.png"),    // complete
            _ => ("#90A4AE", "ic_activity_grey.png")      // not started
        };
    }

    /// <summary>
    /// Without a live look, code 7 means complete; with one, completion is the PC_Accepted value of
    /// ActivityInstance.State.
    /// </summary>
    private bool IsCompleteState(int state) => _liveStateLook == null
        ? state == 7
        : (ActivityInstance.State)state == ActivityInstance.State.PC_Accepted;

    /// <summary>
    /// Known lane prefixes get fixed codes; any other lane takes its first three letters,
    /// upper-cased, e.g. "Mechanical" gives "MEC". A name with fewer letters gives a shorter code.
    /// </summary>
    private static string DisciplineCode(string lane)
    {
        if (lane.StartsWith("Civil", StringComparison.OrdinalIgnoreCase)) return "CIV";
        if (lane.StartsWith("Electrical", StringComparison.OrdinalIgnoreCase)) return "ELE";
        if (lane.StartsWith("Commissioning", StringComparison.OrdinalIgnoreCase)) return "COM";
        if (lane.StartsWith("Management", StringComparison.OrdinalIgnoreCase)) return "MGT";
        return new string(lane.Where(char.IsLetter).Take(3).ToArray()).ToUpperInvariant();
    }

    /// <summary>
    /// Each id in nodeIds must be a key of _population, because the lookups below index it
    /// directly.
    /// </summary>
    private void BuildVisuals(HashSet<int> nodeIds, IReadOnlyList<CompiledEdge> edges, HashSet<int> criticalSet)
    {
        // Cleared first so boxes from the previous build never mix with this one; an empty id set
        // leaves a bare 100×100 canvas.
        Nodes.Clear();
        Edges.Clear();
        Lanes.Clear();
        if (nodeIds.Count == 0)
        {
            CanvasWidth = CanvasHeight = 100;
            return;
        }

        // Lane order, and so lane colour, follows the order in which disciplines first appear
        // while enumerating the id set.
        var laneNames = nodeIds.Select(id => _population[id].Discipline).Distinct().ToList();
        var laneHex = new Dictionary<string, string>();
        for (int i = 0; i < laneNames.Count; i++) laneHex[laneNames[i]] = DisciplinePalette[i % DisciplinePalette.Length];
        foreach (var name in laneNames)
            Lanes.Add(new NetworkLaneVisual { Title = DisciplineCode(name) + " · " + name, FillHex = laneHex[name] });

        // Layout works on string ids, which are parsed back to ints to index the positions.
        var layout = NetworkLayout.Compute(
            nodeIds.Select(id => new NodeInput(id.ToString(), _population[id].Discipline)).ToList(),
            edges.Select(e => new EdgeInput(e.From.ToString(), e.To.ToString())).ToList());
        var posById = layout.Nodes.ToDictionary(n => int.Parse(n.Id), n => n);

        foreach (var id in nodeIds)
        {
            // Activities the layout did not place are skipped.
            if (!posById.TryGetValue(id, out var p)) continue;
            var a = _population[id];
            var (accent, icon) = StateStyle(a.State);
            var processHex = laneHex.TryGetValue(a.Discipline, out var pc) ? pc : "#607D8B";
            // The box fill is the lane colour washed toward white, and the accent comes from
            // state; milestones get no discipline code.
            Nodes.Add(new NetworkNodeVisual
            {
                ActivityId = id,
                Title = a.Title,
                Lane = a.Discipline,
                State = a.State,
                IsMilestone = a.IsMilestone,
                IsComplete = IsCompleteState(a.State),
                IsCritical = criticalSet.Contains(id),
                X = p.X,
                Y = p.Y,
                Width = p.Width,
                Height = p.Height,
                FillHex = TintOf(processHex),
                AccentHex = accent,
                IconName = icon,
                DisciplineHex = processHex,
                DisciplineCode = a.IsMilestone ? "" : DisciplineCode(a.Discipline)
            });
        }

        // Edges run from the right side of the source box at mid-height to the left side of the
        // target, e.g. source X 100, width 170, Y 20, height 54 gives (270, 47). An edge is
        // critical only when both ends are.
        foreach (var e in edges)
        {
            if (posById.TryGetValue(e.From, out var fp) && posById.TryGetValue(e.To, out var tp))
                Edges.Add(new NetworkEdgeVisual
                {
                    FromId = e.From,
                    ToId = e.To,
                    X1 = fp.X + fp.Width,
                    Y1 = fp.Y + fp.Height / 2,
                    X2 = tp.X,
                    Y2 = tp.Y + tp.Height / 2,
                    IsCritical = criticalSet.Contains(e.From) && criticalSet.Contains(e.To)
                });
        }

        // Adds a 40-unit margin around the laid-out area.
        CanvasWidth = layout.Width + 40;
        CanvasHeight = layout.Height + 40;
    }

    /// <summary>The set-level drill: one box per data set with synthetic ids, the edges between sets, the
    /// critical path, and the state rollup of a representative selector carrying a state summary.</summary>
    private void BuildSetVisuals(CompiledSetNetwork net, List<MapItem_VM> activeMaps)
    {
        Nodes.Clear();
        Edges.Clear();
        Lanes.Clear();
        // Synthetic ids are rebuilt on every call as 1..n in net.Nodes order, so they are only
        // meaningful within this build.
        _setSyntheticId.Clear();
        if (net.Nodes.Count == 0)
        {
            CanvasWidth = CanvasHeight = 100;
            return;
        }

        // Identity key → the approximate member count, and a representative vm carrying a state summary.
        var approxByKey = activeMaps.SelectMany(m => m.Nodes).GroupBy(KeyOf)
            .ToDictionary(g => g.Key, g => g.Sum(n => n.CountHint));
        var vmByKey = activeMaps.SelectMany(m => m.Nodes).Where(n => n.HasStateSummary).GroupBy(KeyOf)
            .ToDictionary(g => g.Key, g => g.First());

        int next = 1;
        foreach (var s in net.Nodes) _setSyntheticId[s.Key] = next++;

        // When more than half the boxes are critical the path isn't actionable — show none.
        var crit = new HashSet<string>(net.CriticalPathKeys);
        // E.g. with 10 boxes, 6 critical keys exceed 5 and are cleared, while 5 would be kept.
        if (crit.Count > net.Nodes.Count * 0.5) crit.Clear();

        var opts = new NetworkLayout.LayoutOptions(170, 54, 60, 14, 28, 4, null, false);
        // Every box goes in the single lane "set". Edges whose keys have no synthetic id are
        // filtered out before layout.
        var layout = NetworkLayout.Compute(
            net.Nodes.Select(s => new NodeInput(_setSyntheticId[s.Key].ToString(), "set")).ToList(),
            net.Edges.Where(e => _setSyntheticId.ContainsKey(e.FromKey) && _setSyntheticId.ContainsKey(e.ToKey))
                .Select(e => new EdgeInput(_setSyntheticId[e.FromKey].ToString(), _setSyntheticId[e.ToKey].ToString()))
                .ToList(),
            opts);
        var posBySynId = layout.Nodes.ToDictionary(n => int.Parse(n.Id), n => n);

        foreach (var s in net.Nodes)
        {
            var synId = _setSyntheticId[s.Key];
            if (!posBySynId.TryGetValue(synId, out var p)) continue;
            // A set counts as resolved only when it has members. The 99.5 cut-off matches
            // SetRollupStyle, so a green box is also flagged complete.
            var resolved = s.MemberCount > 0;
            var (hex, accent) = SetRollupStyle(s.RollupPercent, resolved);
            // With no representative node, vm stays null, and the state fields fall back to null,
            // empty text or false.
            vmByKey.TryGetValue(s.Key, out var vm);
            Nodes.Add(new NetworkNodeVisual
            {
                ActivityId = synId,
                SetKey = s.Key,
                Title = s.Title,
                Subtitle = SetSubtitle(s, approxByKey),
                Lane = s.Title,
                IsMilestone = s.IsGate,
                IsComplete = resolved && s.RollupPercent >= 99.5,
                IsCritical = crit.Contains(s.Key),
                X = p.X,
                Y = p.Y,
                Width = p.Width,
                Height = p.Height,
                FillHex = hex,
                AccentHex = accent,
                IconName = "",
                DisciplineHex = accent,
                DisciplineCode = "",
                StateRollupBrush = vm?.StateRollupBrush,
                StateTotalText = vm?.StateTotalText ?? "",
                HasStateSummary = vm?.HasStateSummary ?? false,
                StateSummaryAgeText = vm != null ? StateSummaryAgeText(vm.StateSummaryQueriedUtc) : ""
            });
        }

        // Uses the same edge geometry as BuildVisuals, with both keys resolved through their
        // synthetic ids to placed boxes.
        foreach (var e in net.Edges)
        {
            if (_setSyntheticId.TryGetValue(e.FromKey, out var f) && _setSyntheticId.TryGetValue(e.ToKey, out var t)
                && posBySynId.TryGetValue(f, out var fp) && posBySynId.TryGetValue(t, out var tp))
                Edges.Add(new NetworkEdgeVisual
                {
                    FromId = f, ToId = t,
                    X1 = fp.X + fp.Width, Y1 = fp.Y + fp.Height / 2,
                    X2 = tp.X, Y2 = tp.Y + tp.Height / 2,
                    IsCritical = crit.Contains(e.FromKey) && crit.Contains(e.ToKey)
                });
        }

        CanvasWidth = layout.Width + 40;
        CanvasHeight = layout.Height + 40;
    }

    /// <summary>Rollup copy for a set box (the "data set" zoom level): gates are point events; resolved sets
    /// read "N activities · P% done"; unresolved sets show the approximate member count instead.</summary>
    private static string SetSubtitle(SetNode s, IReadOnlyDictionary<string, int> approxByKey)
    {
        // A gate reads as a milestone even if it has members. Otherwise, e.g. 1 member at 40%
        // gives "1 activity · 40% done", and an unresolved set with no hint gives "double-click to
        // drill in".
        if (s.IsGate) return "milestone gate";
        if (s.MemberCount > 0) return $"{s.MemberCount} activit{(s.MemberCount == 1 ? "y" : "ies")} · {s.RollupPercent:0}% done";
        var approx = approxByKey.TryGetValue(s.Key, out var a) ? a : 0;
        return approx > 0 ? $"~{approx} activit{(approx == 1 ? "y" : "ies")} · double-click to drill" : "double-click to drill in";
    }

    /// <summary>Wash hex + accent hex for a set box by its rollup: 0% → grey, in progress → orange,
    /// 100% → green. Unresolved sets fall back to a neutral grey tint.</summary>
    private static (string hex, string accent) SetRollupStyle(double pct, bool resolved)
    {
        // Unresolved sets stay neutral whatever their percentage; otherwise ≥ 99.5 is green,
        // anything above 0 is orange, and 0 is grey.
        if (!resolved) return ("#F1F4F6", "#9AA7AC");
        if (pct >= 99.5) return (TintOf("#2E7D52"), "#2E7D52");   // complete — green wash + green accent
        if (pct > 0) return (TintOf("#E08A2B"), "#E08A2B");       // in progress — orange wash + orange accent
        return (TintOf("#90A4AE"), "#90A4AE");                    // not started — grey
    }

    /// <summary>How long ago the state counts were queried, as a short phrase; empty when never queried.</summary>
    private static string StateSummaryAgeText(DateTime? queriedUtc)
    {
        if (!queriedUtc.HasValue) return "";
        var age = DateTime.UtcNow - queriedUtc.Value;
        // A timestamp later than now is clamped to zero, so it reads "just now" rather than a
        // negative age.
        if (age < TimeSpan.Zero) age = TimeSpan.Zero;
        // Values are truncated, e.g. 59.9 minutes gives "59 min ago" and 90 minutes gives "1 h
        // ago".
        var when = age.TotalMinutes < 1 ? "just now"
            : age.TotalMinutes < 60 ? $"{(int)age.TotalMinutes} min ago"
            : age.TotalHours < 24 ? $"{(int)age.TotalHours} h ago"
            : $"{(int)age.TotalDays} d ago";
        return "State counts queried " + when;
    }

    /// <summary>The compute tooltip body: a one-line summary + returning findings (or a clean "✓").</summary>
    private void RunSetValidation(int activeMapCount, CompiledSetNetwork net)
    {
        // Reads the Nodes and Edges collections, so it must run after BuildSetVisuals. The
        // critical count reflects the over-half clearing done there.
        var findings = net.Findings.Select(f => new Finding { Severity = f.Severity, Title = f.Title, Detail = f.Detail }).ToList();
        var critical = Nodes.Count(n => n.IsCritical);
        var summary = $"{Nodes.Count} group{(Nodes.Count == 1 ? "" : "s")} · {Edges.Count} dependenc{(Edges.Count == 1 ? "y" : "ies")} · " +
                      $"critical path {critical} · {activeMapCount} map{(activeMapCount == 1 ? "" : "s")} active";
        if (findings.Count == 0) summary += "  ✓ no issues";
        Validation.Set(summary, findings);
        SetComposedStatus(summary);
    }

    /// <summary>The compute tooltip body: a one-line summary + the returning findings.</summary>
    private void RunValidation(int activeMapCount, IReadOnlyList<NetworkFinding> compiledFindings)
    {
        // Like RunSetValidation, it counts the collections filled by BuildVisuals, so it must
        // follow that call.
        var findings = compiledFindings.Select(f => new Finding { Severity = f.Severity, Title = f.Title, Detail = f.Detail }).ToList();
        var critical = Nodes.Count(n => n.IsCritical);
        var summary = $"{Nodes.Count} nodes · {Edges.Count} dependencies · critical path {critical} · {activeMapCount} map{(activeMapCount == 1 ? "" : "s")} active";
        if (findings.Count == 0) summary += "  ✓ no issues";
        Validation.Set(summary, findings);
        SetComposedStatus(summary);
    }

    /// <summary>
    /// HashSet.Add returns false if the id is already present, so this both checks for and marks an
    /// in-flight fetch. Short-circuiting means an id is only marked when it is positive and not
    /// cached, and later calls for it return false while it stays marked.
    /// </summary>
    private bool ShouldFetchBreadcrumb(int scopeId) =>
        scopeId > 0
        && !_scopeBreadcrumbCache.ContainsKey(scopeId)
        && _scopeBreadcrumbFetching.Add(scopeId);

    /// <summary>
    /// Same check-and-mark pattern, for activities not yet in the population.
    /// </summary>
    private bool ShouldFetchActivityTitle(int activityId) =>
        activityId > 0
        && !_population.ContainsKey(activityId)
        && _activityTitleFetching.Add(activityId);

    /// <summary>Persisted id for a picker row: the folder id for a persisted folder, otherwise the map's id.</summary>
    internal static int PlanIdOf(MapTreeNode_VM n) => n.IsPersistedFolder ? n.FolderId : n.Map?.PersistId ?? 0;

    /// <summary>
    /// Looks up WorkPackage_ActivityInstance relations for the activity and takes the first
    /// positive parent id; a null result or no match gives 0.
    /// </summary>
    internal static async Task<int> GetParentWorkPackageIdAsync(int activityId)
    {
        var rels = await Tools.AE.GetRelMatchesAsync((int)RelTypes.WorkPackage_ActivityInstance, 0, 0, activityId);
        return rels?.FirstOrDefault(r => r.idP > 0)?.idP ?? 0;
    }

    private bool NeedsTitleFetch(int id) => !_population.ContainsKey(id);

    /// <summary>
    /// Holds the progress sink, cancellation token and running counters for one build. Report turns
    /// the counters into the detail line, e.g. 1 map and 3 folders gives "1 map built · 3 folders
    /// read", and does nothing when Progress is null.
    /// </summary>
    private sealed class BuildCtx
    {
        public IProgress<NetworkMapBuildProgress>? Progress;
        public CancellationToken Ct;
        public int MapsBuilt;
        public int FoldersRead;

        public void Report(string message)
        {
            Progress?.Report(new NetworkMapBuildProgress(message,
                $"{MapsBuilt} map{(MapsBuilt == 1 ? "" : "s")} built · {FoldersRead} folder{(FoldersRead == 1 ? "" : "s")} read"));
        }
    }
}
