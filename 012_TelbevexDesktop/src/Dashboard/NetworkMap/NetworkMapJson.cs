using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Reads and writes the <c>ae-network-map</c> document — the designer's v2 file format. Shape: root
/// <c>{ format, version, name, accentHex?, nodes[], linkers[] }</c>; each node is
/// <c>{ key, title, isGate, kind ("activity" | "milestone"), weightFactor, x, y }</c> and each linker
/// <c>{ from, to, pattern, edge, lagDays, matchKey? }</c>. Enums are by-name so the file survives
/// reordering; unknown fields are ignored on import.
/// </summary>
public static class NetworkMapJson
{
    // ---- Wire DTOs (stable camelCase keys; nothing serialises the WPF view-models directly). ----

    public sealed class MapFile
    {
        [JsonPropertyName("format")]  public string FormatName  { get; set; } = NetworkMapJson.Format;
        [JsonPropertyName("version")] public int    FileVersion  { get; set; } = NetworkMapJson.Version;
        [JsonPropertyName("name")]    public string Name         { get; set; } = "";
        /// <summary>Optional per-map accent colour ("#RRGGBB"). Null when unset.</summary>
        [JsonPropertyName("accentHex")] public string? AccentHex { get; set; }
        [JsonPropertyName("nodes")]   public List<NodeDto>   Nodes   { get; set; } = new();
        [JsonPropertyName("linkers")] public List<LinkerDto> Linkers { get; set; } = new();
    }

    public sealed class NodeDto
    {
        [JsonPropertyName("key")]     public string Key    { get; set; } = "";
        [JsonPropertyName("title")]   public string Title  { get; set; } = "";
        /// <summary>Weight multiplier of the node.</summary>
        [JsonPropertyName("weightFactor")] public double WeightFactor { get; set; }
        [JsonPropertyName("isGate")] public bool IsGate { get; set; }
        /// <summary>How the node draws: "milestone" (gate diamond) vs "activity" (the default box).</summary>
        [JsonPropertyName("kind")] public string? Kind { get; set; }
        [JsonPropertyName("x")]       public double X        { get; set; }
        [JsonPropertyName("y")]       public double Y        { get; set; }
        /// <summary>Optional lane key.</summary>
        [JsonPropertyName("lane")]    public string? Lane    { get; set; }
        /// <summary>Optional status line under the title.</summary>
        [JsonPropertyName("statusHint")] public string? StatusHint { get; set; }
    }

    public sealed class LinkerDto
    {
        [JsonPropertyName("from")]    public string From    { get; set; } = "";   // source node key
        [JsonPropertyName("to")]      public string To      { get; set; } = "";   // target node key
        [JsonPropertyName("pattern")] public string Pattern { get; set; } = nameof(LinkPattern.SetToSet);
        [JsonPropertyName("edge")]    public string Edge    { get; set; } = nameof(EdgeKind.FS);
        [JsonPropertyName("lagDays")] public int LagDays    { get; set; }         // 0 = none
        [JsonPropertyName("matchKey")] public string? MatchKey { get; set; }      // MatchByKey / SpatialPrecedence
    }

    // ---- Public API ------------------------------------------------------------------------

    public const string Format = "ae-network-map";
    public const int    Version = 2;

    /// <summary>
    /// Serialises a map to the <c>ae-network-map</c> document. Nodes get stable ordinal keys ("n001"…)
    /// and linkers are written as {from,to} through them; linkers with a missing endpoint are left out.
    /// </summary>
    public static string ToJson(MapItem_VM map)
    {
        // Keys are assigned by the node's position in map.Nodes, so the same map exported twice
        // yields the same keys.
        if (map == null) throw new ArgumentNullException(nameof(map));

        // Stable ordinal keys for this export.
        var keyByNode = new Dictionary<SelectorRef_VM, string>();
        int ordinal = 0;
        // The ":000" format pads to three digits, so the third node is "n003"; from the thousandth
        // node on, keys grow to four digits and stay unique.
        foreach (var node in map.Nodes)
            keyByNode[node] = $"n{++ordinal:000}";

        var doc = new MapFile
        {
            Name  = map.Name ?? "",
            Nodes = map.Nodes.Select(n => new NodeDto
            {
                Key    = keyByNode[n],
                Title  = n.Title ?? "",
                WeightFactor = n.WeightFactor,
                IsGate = n.IsGate,
                Kind = n.IsGate ? "milestone" : "activity",
                X = n.CanvasX,
                Y = n.CanvasY,
            }).ToList(),
            Linkers = map.Linkers
                         .Where(l => l.Source != null && l.Target != null && keyByNode.ContainsKey(l.Source) && keyByNode.ContainsKey(l.Target))
                         .Select(l =>
                         {
                             var d = new LinkerDto
                             {
                                 From    = keyByNode[l.Source],
                                 To      = keyByNode[l.Target],
                                 Pattern = l.Pattern.ToString(),
                                 Edge    = l.Edge.ToString(),
                                 LagDays = l.LagDays,
                                 MatchKey = l.Pattern is LinkPattern.MatchByKey or LinkPattern.Spatial ? l.MatchKeyName : null,
                             };
                             return d;
                         })
                         .ToList(),
            AccentHex = map.AccentHex,
        };

        return JsonSerializer.Serialize(doc, _options);
    }

    /// <summary>
    /// Builds an editable <see cref="MapItem_VM"/> from a network-map JSON document, or throws
    /// <see cref="InvalidOperationException"/> with a readable reason on a wrong/garbled/forward-version
    /// file. If every node has no explicit position (the whole layout is origin), nodes are auto-laid-out
    /// left→right by prerequisite depth, so a hand-written file still opens as a readable map.
    /// </summary>
    public static MapItem_VM FromJson(string json)
    {
        MapFile doc;
        // The null-forgiving operator is not a guarantee: a literal "null" document deserialises
        // to null, which the check below rejects.
        try { doc = JsonSerializer.Deserialize<MapFile>(json, _options)!; }
        catch (JsonException ex) { throw new InvalidOperationException("Not valid JSON: " + ex.Message); }

        // The format name is compared case-insensitively, so "AE-Network-Map" is also accepted.
        if (doc == null || !string.Equals(doc.FormatName, NetworkMapJson.Format, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Not an {NetworkMapJson.Format} file (expected \"format\": \"{NetworkMapJson.Format}\").");
        // Only newer versions are refused; older or missing versions (0) are read with the current
        // field set.
        if (doc.FileVersion > NetworkMapJson.Version)
            throw new InvalidOperationException($"File is format version {doc.FileVersion}; this build reads up to {NetworkMapJson.Version}.");
        if (doc.Nodes == null || doc.Nodes.Count == 0)
            throw new InvalidOperationException("The file contains no nodes.");

        // A blank or whitespace name becomes "Imported map", so an imported map always has a
        // usable name.
        var map = new MapItem_VM { Name = string.IsNullOrWhiteSpace(doc.Name) ? "Imported map" : doc.Name.Trim() };
        if (!string.IsNullOrWhiteSpace(doc.AccentHex)) map.AccentHex = doc.AccentHex;

        var keyToNode = new Dictionary<string, SelectorRef_VM>(StringComparer.Ordinal);
        foreach (var nd in doc.Nodes)
        {
            var node = new SelectorRef_VM
            {
                Title        = nd.Title ?? "",
                Grain        = NodeGrain.Set,   // the authoring designer is Set-grain only
                IsGate       = nd.IsGate || string.Equals(nd.Kind, "milestone", StringComparison.OrdinalIgnoreCase),
                WeightFactor = nd.WeightFactor,
                CanvasX      = nd.X,
                CanvasY      = nd.Y,
            };
            map.Nodes.Add(node);
            // Nodes without a key are still added but cannot be linked; a duplicate key points at
            // the last node that used it.
            if (!string.IsNullOrEmpty(nd.Key)) keyToNode[nd.Key] = node;
        }

        int skipped = 0;
        foreach (var lk in doc.Linkers ?? new List<LinkerDto>())
        {
            // Dangling linkers are counted and the whole import fails below, instead of quietly
            // loading a map with missing edges.
            if (lk.From == null || lk.To == null || !keyToNode.TryGetValue(lk.From, out var src) || !keyToNode.TryGetValue(lk.To, out var dst))
            { skipped++; continue; }                                 // dangling endpoint — can't make an edge
            // An unknown or misspelled pattern or edge name falls back to SetToSet / FS, matching
            // the DTO defaults, rather than failing.
            var pattern = Enum.TryParse(lk.Pattern, ignoreCase: true, out LinkPattern lp) ? lp : LinkPattern.SetToSet;
            var edge    = Enum.TryParse(lk.Edge,    ignoreCase: true, out EdgeKind   ek) ? ek : EdgeKind.FS;
            var linker = new Linker_VM { Source = src, Target = dst, Pattern = pattern, Edge = edge, LagDays = lk.LagDays };
            if (!string.IsNullOrWhiteSpace(lk.MatchKey)) linker.MatchKeyName = lk.MatchKey;
            map.Linkers.Add(linker);
        }

        if (skipped > 0)
            throw new InvalidOperationException($"{skipped} linker(s) reference node keys that aren't in the file.");

        // No explicit positions at all (every node still at origin) → don't stack them; lay out a readable chain.
        if (doc.Nodes.All(n => n.X == 0d && n.Y == 0d) && doc.Nodes.Count > 1)
            AutoLayout(map);

        return map;
    }

    // ---- Layout fallback (only for files with no positions) ---------------------------------

    private const double ColW = 252, RowH = 84, Margin = 40;

    /// <summary>Lays nodes out left→right by longest prerequisite chain, stacked per column.</summary>
    private static void AutoLayout(MapItem_VM map)
    {
        var nodes = map.Nodes.ToList();
        var outgoing = new Dictionary<SelectorRef_VM, List<SelectorRef_VM>>();
        var indeg = nodes.ToDictionary(n => n, _ => 0);
        foreach (var l in map.Linkers)
        {
            // Self-loops are ignored so a node cannot block its own ranking.
            if (l.Source == null || l.Target == null || ReferenceEquals(l.Source, l.Target)) continue;
            if (!outgoing.TryGetValue(l.Source, out var list)) outgoing[l.Source] = list = new List<SelectorRef_VM>();
            list.Add(l.Target);
            // Every linker endpoint comes from map.Nodes, so the indexer always finds the target.
            indeg[l.Target]++;
        }

        // Longest-path ranking (Kahn topological, depth = max(pred depth + 1)); cycle members keep rank 0.
        var rank = nodes.ToDictionary(n => n, _ => 0);
        var remaining = new Dictionary<SelectorRef_VM, int>(indeg);
        // Only nodes with no incoming edges start the walk; nodes on a cycle never reach zero and
        // keep rank 0.
        var queue = new Queue<SelectorRef_VM>(nodes.Where(n => remaining[n] == 0));
        var added = new HashSet<SelectorRef_VM>();
        while (queue.Count > 0)
        {
            var n = queue.Dequeue();
            // Guards against processing a node twice; each node is enqueued at most once anyway
            // because its count hits zero only once.
            if (!added.Add(n)) continue;
            if (!outgoing.TryGetValue(n, out var succ)) continue;
            foreach (var s in succ)
            {
                // Rank is the longest chain: for A→B→C plus A→C, C ends at rank 2, not 1.
                rank[s] = Math.Max(rank[s], rank[n] + 1);
                if (--remaining[s] == 0) queue.Enqueue(s);
            }
        }

        // Each rank is a column and nodes stack in map order; rank 2 row 1 sits at x = 40 + 2·252
        // = 544, y = 40 + 84 = 124.
        foreach (var col in nodes.GroupBy(n => rank[n]).OrderBy(g => g.Key))
        {
            int row = 0;
            foreach (var n in col)
            {
                n.CanvasX = Margin + col.Key * ColW;
                n.CanvasY = Margin + (row++) * RowH;
            }
        }
    }

    /// <summary>
    /// Null fields (accentHex, matchKey, lane, statusHint) are left out of the written file rather
    /// than written as null.
    /// </summary>
    private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
    {
        WriteIndented             = true,
        DefaultIgnoreCondition    = JsonIgnoreCondition.WhenWritingNull,
    };
}
