namespace Telbevex.Base.Business;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Lane-banded Sugiyama layout — the single vendor-neutral engine the operator
/// network diagram is drawn with (EA Heterogeneous Network Metamodel). Pure C#,
/// no I/O, no platform dependencies, so the same algorithm produces an SVG or a
/// .drawio document deterministically.
///
/// This is intentionally a *compact* Sugiyama: the graph is a DAG (the
/// EdgeCycleDetector guarantees it), and the EA supply chain decomposes into
/// parallel lane **chains** (upstream → downstream runs), so the full generality
/// of network-simplex (Gansner et al.) is unnecessary — longest-path layering
/// with a shallow barycentre sweep yields the readable banded layout that
/// matters. The spec ("a pluggable Sugiyama/layer engine (vendored or
/// own, npm package beside it)") explicitly allows a vendored engine to replace
/// this one later; the <c>NetworkLayout</c> surface is what callers bind to.
///
/// Algorithm:
/// 1. <b>Layer assignment</b> — longest path from the sources: a node's layer is
///    one more than the deepest of its predecessors. Layer 0 holds the source
///    interfaces.
/// 2. <b>Ordering</b> — within a layer, nodes start in input order (with
///    <c>GroupByLane</c>, by their lane's declared order first), then a few
///    barycentre sweeps reduce edge crossings.
/// 3. <b>Placement</b> — layers run left-to-right (longest-path flow). By
///    default each column stacks its nodes and is centred vertically on the
///    tallest column. With <c>GroupByLane</c> every lane owns a horizontal band
///    whose height is the peak number of its nodes in any one layer; a node
///    takes the next free slot of its lane's band in its column.
/// </summary>
public static class NetworkLayout
{
    /// <summary>A node to lay out — id plus the lane it belongs to.</summary>
    public sealed record NodeInput(string Id, string Lane);

    /// <summary>An edge — dependency direction from source to target.</summary>
    public sealed record EdgeInput(string FromId, string ToId);

    /// <summary>The placed position of one node.</summary>
    /// <param name="Id">The node's content-stable id.</param>
    /// <param name="Lane">The lane the node belongs to.</param>
    /// <param name="Layer">Longest-path layer (0 = a source interface) — the column.</param>
    /// <param name="OrderInLayer">Top-to-bottom order among the nodes of that column.</param>
    /// <param name="LaneOrder">The lane's position in <see cref="LaneBand.Order"/>.</param>
    /// <param name="SlotInLane">
    /// Row slot of the node within its lane band (<c>GroupByLane</c> layout),
    /// or within its column in the default layout.
    /// </param>
    /// <param name="X">Top-left X.</param>
    /// <param name="Y">Top-left Y.</param>
    /// <param name="Width">Box width.</param>
    /// <param name="Height">Box height.</param>
    public sealed record NodePosition(
        string Id,
        string Lane,
        int Layer,
        int OrderInLayer,
        int LaneOrder,
        int SlotInLane,
        double X,
        double Y,
        double Width,
        double Height);

    /// <summary>One lane's horizontal band. Only the <c>GroupByLane</c> layout
    /// produces bands; the default column layout leaves
    /// <see cref="LayoutResult.Lanes"/> empty.</summary>
    public sealed record LaneBand(string Lane, int Order, double Y, double Height);

    /// <summary>The full result — positioned nodes, lane bands, and layout metrics.</summary>
    /// <param name="LayerCount">Number of columns (longest-path depth + 1).</param>
    /// <param name="HasCycle">True when the (precondition-checked) input still cycled — defensive; should always be false.</param>
    /// <param name="Width">Total width.</param>
    /// <param name="Height">Total height.</param>
    /// <param name="CrossingsBefore">Edge crossings (layer-adjacent) before ordering sweeps — for evidence in the report.</param>
    /// <param name="CrossingsAfter">Edge crossings after ordering sweeps.</param>
    public sealed record LayoutResult(
        IReadOnlyList<NodePosition> Nodes,
        IReadOnlyList<LaneBand> Lanes,
        int LayerCount,
        bool HasCycle,
        double Width,
        double Height,
        int CrossingsBefore,
        int CrossingsAfter);

    /// <summary>Tunables for the layout.</summary>
    /// <param name="NodeWidth">Every node is drawn at this width (one figure uses one size).</param>
    /// <param name="NodeHeight">Every node is drawn at this height.</param>
    /// <param name="ColumnGap">Horizontal gap between layer columns.</param>
    /// <param name="RowGap">Vertical gap between nodes within a column.</param>
    /// <param name="LaneGap">Vertical gap between lane bands.</param>
    /// <param name="Sweeps">Barycentre sweeps for crossing reduction.</param>
    /// <param name="LaneOrder">Explicit lane ordering (top-to-bottom). Missing
    /// lanes are appended in first-appearance order; no lanes at all derive the
    /// order from the nodes.</param>
    /// <param name="GroupByLane">
    /// Lane-banded layout: every lane owns a band across all columns, nodes are
    /// kept grouped by lane rank, and a band's height is the peak number of its
    /// nodes in any one column. The default instead stacks each column's nodes
    /// centred on the tallest column, without bands.
    /// </param>
    public sealed record LayoutOptions(
        double NodeWidth = 170,
        double NodeHeight = 46,
        double ColumnGap = 60,
        double RowGap = 14,
        double LaneGap = 28,
        int Sweeps = 4,
        IReadOnlyList<string>? LaneOrder = null,
        bool GroupByLane = false);

    /// <summary>
    /// Compute the layout. Edges whose endpoint is not in <paramref name="nodes"/>
    /// are ignored (defensive — callers should pass a closed node set; the
    /// vocabulary builder does).
    /// </summary>
    /// <param name="nodes">The nodes to lay out, in stable order.</param>
    /// <param name="edges">The graph's edges.</param>
    /// <param name="options">Layout tunables; defaults apply when null.</param>
    public static LayoutResult Compute(
        IReadOnlyList<NodeInput> nodes,
        IReadOnlyList<EdgeInput> edges,
        LayoutOptions? options = null)
    {
        LayoutOptions opts = options ?? new LayoutOptions();
        if (nodes is null || nodes.Count == 0)
        {
            return new LayoutResult(
                System.Array.Empty<NodePosition>(),
                System.Array.Empty<LaneBand>(),
                0,
                false,
                0,
                0,
                0,
                0);
        }

        HashSet<string> nodeIds = new(nodes.Select(n => n.Id), StringComparer.Ordinal);
        // Ids must be unique: ToDictionary throws ArgumentException on a repeated id, so a
        // duplicate node fails here before any layout work.
        Dictionary<string, string> laneOf = nodes.ToDictionary(n => n.Id, n => n.Lane, StringComparer.Ordinal);

        // Outgoing and incoming adjacency, restricted to in-graph endpoints.
        Dictionary<string, List<string>> outAdj = nodes.ToDictionary(n => n.Id, _ => new List<string>(), StringComparer.Ordinal);
        Dictionary<string, List<string>> inAdj = nodes.ToDictionary(n => n.Id, _ => new List<string>(), StringComparer.Ordinal);
        List<EdgeInput> graphEdges = new();
        foreach (EdgeInput e in edges ?? System.Array.Empty<EdgeInput>())
        {
            // Self-loops are dropped as well as dangling edges, so a node never becomes its own
            // predecessor. A repeated edge is kept, and it counts once per copy in both indegree
            // and crossings.
            if (!nodeIds.Contains(e.FromId) || !nodeIds.Contains(e.ToId) || e.FromId == e.ToId)
            {
                continue;
            }

            outAdj[e.FromId].Add(e.ToId);
            inAdj[e.ToId].Add(e.FromId);
            graphEdges.Add(e);
        }

        // Longest-path layering via Kahn topological order: a node enters the
        // queue once all its predecessors are placed, and its layer is one more
        // than the deepest predecessor's. A cycle (which the cycle detector
        // forbids) would leave some nodes unordered — flagged via a node-count
        // mismatch rather than thrown, so the renderer can still emit a report.
        Dictionary<string, int> layer = nodes.ToDictionary(n => n.Id, _ => 0, StringComparer.Ordinal);
        Dictionary<string, int> indegree = nodes.ToDictionary(n => n.Id, n => inAdj[n.Id].Count, StringComparer.Ordinal);
        // Indegree counts every kept edge, duplicates included. Each copy is decremented once
        // below, so a node still reaches zero exactly when all its in-edges have been consumed.
        Queue<string> ready = new(indegree.Where(kv => kv.Value == 0).Select(kv => kv.Key));
        int placed = 0;
        while (ready.Count > 0)
        {
            string id = ready.Dequeue();
            placed++;
            foreach (string nxt in outAdj[id])
            {
                // Layers only ever grow. A node is dequeued only after all its predecessors, so
                // its layer is final by then. For example, with edges A→B, A→C and B→C, C ends at
                // layer 2, not 1.
                if (layer[id] + 1 > layer[nxt])
                {
                    layer[nxt] = layer[id] + 1;
                }

                if (--indegree[nxt] == 0)
                {
                    ready.Enqueue(nxt);
                }
            }
        }

        // Any node left with a non-zero indegree was never dequeued, so a count short of the node
        // total means a cycle exists.
        bool hasCycle = placed != nodes.Count;
        if (hasCycle)
        {
            // Cycle members never enter `ready`; a single forward pass lifts
            // each node past its predecessors' current layer, so cyclic input
            // still gets a bounded, deterministic layering.
            foreach (NodeInput n in nodes)
            {
                // This is one pass in input order, so the result depends on that order. A node
                // whose predecessor appears later in the list sees that predecessor's layer from
                // before it was lifted.
                foreach (string pred in inAdj[n.Id])
                {
                    if (layer[pred] + 1 > layer[n.Id])
                    {
                        layer[n.Id] = layer[pred] + 1;
                    }
                }
            }
        }

        // Layers start at 0 and never go negative, so the column count is the deepest layer plus
        // one.
        int layerCount = nodes.Count == 0 ? 0 : layer.Values.Max() + 1;

        // Lane rank used for row ordering (lane order preserved top-to-bottom).
        Dictionary<string, int> laneOrderMap = new(StringComparer.Ordinal);
        if (opts.LaneOrder is not null && opts.LaneOrder.Count > 0)
        {
            for (int i = 0; i < opts.LaneOrder.Count; i++)
            {
                laneOrderMap[opts.LaneOrder[i]] = i;
            }
        }

        foreach (NodeInput n in nodes)
        {
            if (!laneOrderMap.ContainsKey(n.Lane))
            {
                // Unlisted lanes take the next rank after those already mapped. For example, with
                // LaneOrder [A, B], a first-seen lane C gets rank 2.
                laneOrderMap[n.Lane] = laneOrderMap.Count; // first-appearance order appended
            }
        }

        // Initial deterministic ordering within each layer: input order, with
        // the lane rank as the outer key under GroupByLane.
        List<List<string>> ordered = new();
        for (int l = 0; l < layerCount; l++)
        {
            ordered.Add(new List<string>());
        }

        int inputIdx = 0;
        // The counter is captured and advanced as ToDictionary enumerates, so each node gets its
        // index in the input list.
        Dictionary<string, int> inputOrder = nodes.ToDictionary(n => n.Id, _ => inputIdx++, StringComparer.Ordinal);
        for (int l = 0; l < layerCount; l++)
        {
            IEnumerable<NodeInput> source = nodes.Where(n => layer[n.Id] == l);
            // Under GroupByLane the lane rank is the outer key, so each lane's nodes sit
            // contiguously in every column before any sweep runs.
            source = opts.GroupByLane
                ? source.OrderBy(n => laneOrderMap[n.Lane]).ThenBy(n => inputOrder[n.Id])
                : source.OrderBy(n => inputOrder[n.Id]);
            ordered[l] = source.Select(n => n.Id).ToList();
        }

        // Barycentre sweeps: alternately order each layer by the mean position
        // of its neighbours in the adjacent (already ordered) layer. Standard
        // two-pass (down, up) to reduce edge crossings. Under GroupByLane the
        // lane rank stays the outer key so lane bands never re-mix.
        int crossingsBefore = CountCrossings(ordered, outAdj);
        // Even sweeps go downward and order each layer by its predecessors (inAdj). Odd sweeps go
        // upward and order by successors (outAdj). A negative Sweeps value runs no sweeps.
        for (int sweep = 0; sweep < Math.Max(0, opts.Sweeps); sweep++)
        {
            if (sweep % 2 == 0)
            {
                for (int l = 1; l < layerCount; l++)
                {
                    OrderLayerByBarycentre(ordered[l], ordered[l - 1], inAdj, laneOrderMap, laneOf, opts.GroupByLane);
                }
            }
            else
            {
                // Starting at layerCount - 2 leaves the last layer fixed on an upward pass, just
                // as layer 0 stays fixed on a downward one.
                for (int l = layerCount - 2; l >= 0; l--)
                {
                    OrderLayerByBarycentre(ordered[l], ordered[l + 1], outAdj, laneOrderMap, laneOf, opts.GroupByLane);
                }
            }
        }

        int crossingsAfter = CountCrossings(ordered, outAdj);

        // Placement. Longest-path flow is left-to-right — every edge points to a
        // strictly later layer — so the layers are the columns.
        if (!opts.GroupByLane)
        {
            // Default layout: each column stacks its nodes in order, centred
            // vertically on the tallest column; no lane bands are produced.
            int legacyMaxRows = 0;
            for (int l = 0; l < layerCount; l++)
            {
                legacyMaxRows = Math.Max(legacyMaxRows, ordered[l].Count);
            }

            // The height includes one trailing RowGap. With the defaults and five rows, that is 5
            // × (46 + 14) = 300.
            double legacyHeight = legacyMaxRows * (opts.NodeHeight + opts.RowGap);
            List<NodePosition> legacyPlaced = new(nodes.Count);
            for (int l = 0; l < layerCount; l++)
            {
                int colCount = ordered[l].Count;
                // This centres shorter columns. For example, a 2-node column beside a 5-node
                // tallest column is shifted down 1.5 rows, which is 1.5 × 60 = 90 with the
                // defaults.
                double topOffset = (legacyMaxRows - colCount) / 2.0 * (opts.NodeHeight + opts.RowGap);
                for (int oi = 0; oi < colCount; oi++)
                {
                    string id = ordered[l][oi];
                    string lane = laneOf[id];
                    legacyPlaced.Add(new NodePosition(
                        id,
                        lane,
                        l,
                        oi,
                        laneOrderMap[lane],
                        oi,
                        l * (opts.NodeWidth + opts.ColumnGap),
                        topOffset + (oi * (opts.NodeHeight + opts.RowGap)),
                        opts.NodeWidth,
                        opts.NodeHeight));
                }
            }

            // The last column adds no trailing gap. With three layers and the defaults, the width
            // is 2 × (170 + 60) + 170 = 630.
            double legacyTotalWidth = layerCount > 0 ? (layerCount - 1) * (opts.NodeWidth + opts.ColumnGap) + opts.NodeWidth : 0;
            return new LayoutResult(legacyPlaced, System.Array.Empty<LaneBand>(), layerCount, hasCycle, legacyTotalWidth, legacyHeight, crossingsBefore, crossingsAfter);
        }

        // Lane-banded layout: each lane's band height is the peak number of its
        // member-nodes that ever share a layer; lanes without nodes get no band.
        Dictionary<string, int> laneCapacity = new(StringComparer.Ordinal);
        foreach (string lane in laneOrderMap.Keys)
        {
            laneCapacity[lane] = 0;
        }

        for (int l = 0; l < layerCount; l++)
        {
            // This counts each lane's nodes within this one column. A lane's capacity becomes its
            // largest such count over all columns.
            foreach (KeyValuePair<string, int> bit in ordered[l].GroupBy(id => laneOf[id]).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal))
            {
                string lane = bit.Key;
                int cnt = bit.Value;
                if (cnt > laneCapacity[lane])
                {
                    laneCapacity[lane] = cnt;
                }
            }
        }

        double rowHeight = opts.NodeHeight + opts.RowGap;
        double colWidth = opts.NodeWidth + opts.ColumnGap;
        // Lanes with capacity 0 are dropped. That covers LaneOrder entries that no node uses, so
        // they get no band and no Y.
        List<string> visibleLanes = laneOrderMap
            .Where(kv => laneCapacity[kv.Key] > 0)
            .OrderBy(kv => kv.Value)
            .Select(kv => kv.Key)
            .ToList();
        Dictionary<string, double> bandY = new(StringComparer.Ordinal);
        List<LaneBand> bands = new();
        double cursor = 0;
        foreach (string lane in visibleLanes)
        {
            bandY[lane] = cursor;
            double bandH = laneCapacity[lane] * rowHeight;
            bands.Add(new LaneBand(lane, laneOrderMap[lane], cursor, bandH));
            cursor += bandH + opts.LaneGap;
        }

        // This removes the gap added after the last band. For example, bands of 60 and 120 with
        // LaneGap 28 give a cursor of 236 and a height of 208.
        double totalHeight = cursor > 0 ? cursor - opts.LaneGap : 0;

        // Within a column, each node takes the next free slot of its lane's band.
        List<NodePosition> placedNodes = new(nodes.Count);
        for (int l = 0; l < layerCount; l++)
        {
            Dictionary<string, int> nextSlot = new(StringComparer.Ordinal);
            Dictionary<string, int> columnSlot = new(StringComparer.Ordinal);
            int order = 0;
            foreach (string id in ordered[l])
            {
                string lane = laneOf[id];
                // Slots restart at 0 in every column and count only the lane's own nodes. A slot
                // is therefore always below that lane's capacity and stays inside its band.
                int slot = nextSlot.TryGetValue(lane, out int s) ? s : 0;
                nextSlot[lane] = slot + 1;
                columnSlot[id] = slot;
                double x = l * colWidth;
                // Every node's lane has at least one node, so the lane is among the visible lanes
                // and bandY has it.
                double y = bandY[lane] + (slot * rowHeight);
                placedNodes.Add(new NodePosition(id, lane, l, order++, laneOrderMap[lane], slot, x, y, opts.NodeWidth, opts.NodeHeight));
            }
        }

        double totalWidth = layerCount > 0 ? (layerCount - 1) * colWidth + opts.NodeWidth : 0;

        return new LayoutResult(placedNodes, bands, layerCount, hasCycle, totalWidth, totalHeight, crossingsBefore, crossingsAfter);
    }

    /// <summary>
    /// Count edge crossings between every pair of consecutive layers — the
    /// standard, sweep-comparable measure: for each pair of edges spanning the
    /// same two layers, they cross when their order is inverted between the
    /// columns. Deterministic: edges are enumerated in layer/node-order order.
    /// </summary>
    public static int CountCrossings(
        IReadOnlyList<List<string>> layers,
        IReadOnlyDictionary<string, List<string>> outAdj)
    {
        int crossings = 0;
        for (int l = 0; l + 1 < layers.Count; l++)
        {
            Dictionary<string, int> colU = Index(layers[l]);
            Dictionary<string, int> colV = Index(layers[l + 1]);
            List<(int U, int V)> edges = new();
            foreach (string u in layers[l])
            {
                foreach (string v in outAdj[u])
                {
                    // Only edges whose target lies in the very next layer are counted. Edges that
                    // skip layers contribute no crossings here.
                    if (colV.TryGetValue(v, out int cv))
                    {
                        edges.Add((colU[u], cv));
                    }
                }
            }

            // Two edges cross when their order is inverted between the layers
            // (𝑢1 left of 𝑢2 but 𝑣1 right of 𝑣2) — and they do NOT cross when
            // they merely share an endpoint, matching the barycentre notion.
            // Enumerated in layer/node-order order, so the count is deterministic.
            edges.Sort((a, b) => a.U != b.U ? a.U.CompareTo(b.U) : a.V.CompareTo(b.V));
            for (int i = 0; i < edges.Count; i++)
            {
                for (int j = i + 1; j < edges.Count; j++)
                {
                    // The strict comparisons mean edges sharing a source (equal U) or a target
                    // (equal V) are never counted as crossing. For example, (0,1) and (1,0) is one
                    // crossing, while (0,1) and (0,0) is none.
                    if (edges[i].U < edges[j].U && edges[i].V > edges[j].V)
                    {
                        crossings++;
                    }
                }
            }
        }

        return crossings;
    }

    private static void OrderLayerByBarycentre(
        List<string> layerNodes,
        List<string> fixedLayer,
        IReadOnlyDictionary<string, List<string>> neighbours,
        IReadOnlyDictionary<string, int> laneOrderMap,
        IReadOnlyDictionary<string, string> laneOf,
        bool groupByLane)
    {
        Dictionary<string, int> fixedPos = Index(fixedLayer);
        // Each node's current index serves as the tie-breaker. It is also the fallback barycentre
        // for nodes with no neighbour in the fixed layer.
        Dictionary<string, int> keep = layerNodes.Select((id, i) => (id, i)).ToDictionary(x => x.id, x => x.i, StringComparer.Ordinal);

        // This is recomputed on every comparison, so a sort over n nodes does O(n log n) neighbour
        // scans.
        double Barycentre(string id)
        {
            // A node's barycentre is the mean position of its already-ordered
            // neighbours in the adjacent layer. A node without such neighbours
            // falls back to its current position (`keep`). Under GroupByLane
            // the guard in `cmp` keeps each lane's nodes grouped.
            List<double> known = neighbours[id].Where(fixedPos.ContainsKey).Select(n => (double)fixedPos[n]).ToList();
            // Only neighbours in the adjacent fixed layer count. Edges reaching farther layers are
            // ignored by this filter.
            return known.Count > 0 ? known.Average() : keep[id];
        }

        // The comparison is lane rank first, under GroupByLane only, then barycentre, then current
        // index. Lane groups therefore cannot interleave.
        int cmp(string a, string b)
        {
            if (groupByLane)
            {
                int laneA = laneOrderMap[laneOf[a]];
                int laneB = laneOrderMap[laneOf[b]];
                if (laneA != laneB)
                {
                    return laneA.CompareTo(laneB);
                }
            }

            int c = Barycentre(a).CompareTo(Barycentre(b));
            // List.Sort is unstable. Breaking ties on the current index keeps equal-barycentre
            // nodes in their prior relative order, so the result stays deterministic.
            return c != 0 ? c : keep[a].CompareTo(keep[b]);
        }

        layerNodes.Sort(cmp);
    }

    private static Dictionary<string, int> Index(List<string> order)
    {
        // If an id repeats, its last index wins.
        Dictionary<string, int> map = new(order.Count, StringComparer.Ordinal);
        for (int i = 0; i < order.Count; i++)
        {
            map[order[i]] = i;
        }

        return map;
    }
}
