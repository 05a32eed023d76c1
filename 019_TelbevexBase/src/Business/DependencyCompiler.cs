using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Business
{
    /// <summary>The pure dependency compiler: no database, no widgets.
    /// <para>
    /// Population + active maps → the compiled network the widget draws and the suggester reads: resolved
    /// (from,to,kind,lag) edges, findings (unmatched ends, orphans, dangling gates, cycles), and the critical path over
    /// the composed network via <see cref="CriticalPath.Calculate"/>. The network is a DAG; this core reports cycles,
    /// it does not resolve them.
    /// </para>
    /// </summary>
    public static class DependencyCompiler
    {
        public static CompiledNetwork Compile(IReadOnlyDictionary<int, DependencyActivity> population,
            IEnumerable<DependencyMap> maps)
        {
            population ??= new Dictionary<int, DependencyActivity>();
            var activeMaps = (maps ?? Enumerable.Empty<DependencyMap>()).Where(m => m.IsActive).ToList();

            var edges = new List<CompiledEdge>();
            var findings = new List<NetworkFinding>();

            // Activities absent from the population resolve to key "" and order 0, which the
            // linker patterns then treat as a real key.
            string KeyOf(int id) => population.TryGetValue(id, out var a) ? a.Key : "";
            int OrderOf(int id) => population.TryGetValue(id, out var a) ? a.Order : 0;

            foreach (var map in activeMaps)
            {
                foreach (var linker in map.Linkers)
                    ResolveLinker(map, linker, edges, findings, KeyOf, OrderOf);

                // Drawn links are emitted when both ends are in the population.
                foreach (var (fromId, toId) in map.ExplicitEdges)
                    if (population.ContainsKey(fromId) && population.ContainsKey(toId))
                        edges.Add(new CompiledEdge(fromId, toId, EdgeKind.FS, 0));
            }

            // Dedupe across maps — the same agreed edge can be echoed by several maps; one edge per (from,to), the first
            // occurrence kept. Self-loops are dropped here too.
            edges = edges.Where(e => e.From != e.To).GroupBy(e => (e.From, e.To)).Select(g => g.First()).ToList();

            // NodeIds is the reporting scope: every member of every active map's nodes. Edge endpoints may lie outside it.
            var nodeIds = new HashSet<int>();
            foreach (var map in activeMaps)
                foreach (var node in map.Nodes)
                    foreach (var id in node.MemberIds)
                        nodeIds.Add(id);

            var allFindings = new List<NetworkFinding>(findings);
            // Findings from linker resolution come first, then the cycle, orphans and dangling
            // gates in that order.
            bool cycle = DetectCycle(nodeIds, edges);
            if (cycle)
                allFindings.Add(new NetworkFinding(FindingSeverity.Error, "Cycle across maps",
                    "The composed network has a loop (A → … → A). Often a cross-team conflict (one map says A→B, another B→A)."));

            var connected = new HashSet<int>();
            foreach (var e in edges) { connected.Add(e.From); connected.Add(e.To); }
            // Milestones are excluded here because they get their own dangling-gate check below;
            // an activity with only outgoing edges still counts as connected.
            foreach (var id in nodeIds.Where(id => !IsMilestone(population, id) && !connected.Contains(id)))
                allFindings.Add(new NetworkFinding(FindingSeverity.Warning, "Orphan activity",
                    $"'{TitleOrId(population, id)}' is in a map but linked to nothing — probably a missing dependency."));

            var hasIncoming = new HashSet<int>(edges.Select(e => e.To));
            foreach (var id in nodeIds.Where(id => IsMilestone(population, id) && !hasIncoming.Contains(id)))
                allFindings.Add(new NetworkFinding(FindingSeverity.Warning, "Dangling gate",
                    $"Milestone '{TitleOrId(population, id)}' has nothing feeding it."));

            // The critical path is computed even when a cycle was found; the set-grain compile
            // skips it in that case.
            var criticalPathIds = ComputeCriticalPath(nodeIds, edges, id => IsMilestone(population, id));

            // NodeIds covers only members of active maps' nodes, but Edges may reference
            // activities outside it; consumers must not assume every edge endpoint is in NodeIds.
            return new CompiledNetwork
            {
                Edges = edges,
                NodeIds = nodeIds,
                Findings = allFindings,
                HasCycle = cycle,
                CriticalPathIds = criticalPathIds,
            };
        }

        // ---- Linker resolution ----

        private static void ResolveLinker(DependencyMap map, DependencyLinker linker, List<CompiledEdge> sink,
            List<NetworkFinding> unmatched, Func<int, string> keyOf, Func<int, int> orderOf)
        {
            void Emit(int from, int to) => sink.Add(new CompiledEdge(from, to, linker.Edge, linker.LagDays));

            // A null end stops the linker quietly, without a finding.
            if (linker.Source == null || linker.Target == null) return; // no member set resolved from that end

            var srcIds = linker.Source.MemberIds;
            var tgtIds = linker.Target.MemberIds;

            switch (linker.Pattern)
            {
                case LinkPattern.SetToSet:
                    foreach (var a in srcIds)
                        foreach (var b in tgtIds)
                            Emit(a, b);
                    return;

                case LinkPattern.ChainByOrder:
                    // Sources are chained per shared activity key, ascending by order, each linked
                    // only to the next. Example: key "X" with orders 3,1,2 gives 1→2→3; the target
                    // set is not used.
                    foreach (var grp in srcIds.GroupBy(keyOf))
                    {
                        // Activities missing from the population all fall under key "" with order
                        // 0, so they chain together in their input order.
                        var chain = grp.OrderBy(orderOf).ToList();
                        for (int i = 0; i + 1 < chain.Count; i++) Emit(chain[i], chain[i + 1]);
                    }
                    return;

                case LinkPattern.MatchByKey:
                case LinkPattern.Spatial:
                {
                    // Every source is linked to every target that shares its key.
                    var tgtByKey = tgtIds.GroupBy(keyOf).ToDictionary(g => g.Key, g => g.ToList());
                    var srcKeys = new HashSet<string>();
                    foreach (var a in srcIds)
                    {
                        var key = keyOf(a);
                        srcKeys.Add(key);
                        if (tgtByKey.TryGetValue(key, out var targets))
                            foreach (var b in targets)
                                Emit(a, b);
                    }
                    // Counted after emitting so a source whose key has no target is reported once
                    // per activity, not per missing target.
                    var unmatchedSrc = srcIds.Count(a => !tgtByKey.ContainsKey(keyOf(a)));
                    var unmatchedTgt = tgtIds.Count(b => !srcKeys.Contains(keyOf(b)));
                    if (unmatchedSrc > 0)
                        unmatched.Add(new NetworkFinding(FindingSeverity.Info, "Unmatched source ends",
                            $"{map.Name}: {unmatchedSrc} '{linker.Source.Title}' activit{(unmatchedSrc == 1 ? "y has" : "ies have")} no matching '{linker.Target.Title}' by {linker.MatchKeyName}."));
                    if (unmatchedTgt > 0)
                        unmatched.Add(new NetworkFinding(FindingSeverity.Info, "Unmatched target ends",
                            $"{map.Name}: {unmatchedTgt} '{linker.Target.Title}' activit{(unmatchedTgt == 1 ? "y has" : "ies have")} no matching '{linker.Source.Title}' by {linker.MatchKeyName}."));
                    return;
                }

                // Patterns with no fixed mapping fall back to the full cross product, same as
                // SetToSet.
                default: // ProgressThreshold and anything else with no fixed structural mapping.
                    foreach (var a in srcIds)
                        foreach (var b in tgtIds)
                            Emit(a, b);
                    return;
            }
        }

        // ---- Cycle detection (Kahn) ----

        private static bool DetectCycle(HashSet<int> nodeIds, List<CompiledEdge> edges)
        {
            // Only NodeIds are counted; an edge with either end outside that scope is skipped
            // entirely, so a loop that passes through an out-of-scope activity is not reported.
            var indegree = nodeIds.ToDictionary(id => id, _ => 0);
            var adjacency = nodeIds.ToDictionary(id => id, _ => new List<int>());
            foreach (var e in edges)
            {
                if (!indegree.ContainsKey(e.To) || !adjacency.ContainsKey(e.From)) continue;
                indegree[e.To]++;
                adjacency[e.From].Add(e.To);
            }

            var queue = new Queue<int>(indegree.Where(kv => kv.Value == 0).Select(kv => kv.Key));
            int sorted = 0;
            while (queue.Count > 0)
            {
                int n = queue.Dequeue();
                sorted++;
                foreach (int next in adjacency[n])
                {
                    indegree[next]--;
                    if (indegree[next] == 0) queue.Enqueue(next);
                }
            }

            // Kahn's sort leaves every node on or downstream of a loop with indegree above zero,
            // so fewer sorted than counted means a cycle. Example: A→B, B→A, C alone sorts only C,
            // 1 of 3.
            return sorted != nodeIds.Count;
        }

        // ---- Critical path ----

        /// <summary>Critical-path ids over the composed network: the <c>NodeIds</c> are scheduled (a milestone with
        /// duration 0, every other node with duration 1) with every compiled edge as a dependency, via the shared
        /// <see cref="CriticalPath.Calculate"/>.</summary>
        private static IReadOnlyCollection<int> ComputeCriticalPath(HashSet<int> nodeIds, List<CompiledEdge> edges,
            Func<int, bool> isMilestone)
        {
            if (nodeIds.Count == 0) return Array.Empty<int>();

            // A milestone takes duration 0 and every other node 1, so the path length counts
            // non-milestone activities plus lags.
            var nodes = nodeIds
                .Select(id => new CriticalPath.WPScheduleInput(id, default, isMilestone(id) ? 0d : 1d))
                .ToList();
            var deps = edges
                .Select(e => new CriticalPath.DependencyInput(e.From, e.To, ToDependencyType(e.Edge), e.LagDays))
                .ToList();

            var result = CriticalPath.Calculate(nodes, deps);
            return result.CriticalPathIds;
        }

        /// <summary>
        /// Any EdgeKind not listed maps to FinishToStart rather than failing.
        /// </summary>
        private static global::Telbevex.Base.Business.CriticalPath.DependencyType ToDependencyType(EdgeKind edge) => edge switch
        {
            EdgeKind.FS => global::Telbevex.Base.Business.CriticalPath.DependencyType.FinishToStart,
            EdgeKind.SS => global::Telbevex.Base.Business.CriticalPath.DependencyType.StartToStart,
            EdgeKind.FF => global::Telbevex.Base.Business.CriticalPath.DependencyType.FinishToFinish,
            EdgeKind.SF => global::Telbevex.Base.Business.CriticalPath.DependencyType.StartToFinish,
            _ => global::Telbevex.Base.Business.CriticalPath.DependencyType.FinishToStart,
        };

        private static bool IsMilestone(IReadOnlyDictionary<int, DependencyActivity> population, int id)
            => population.TryGetValue(id, out var a) && a.IsMilestone;

        private static string TitleOrId(IReadOnlyDictionary<int, DependencyActivity> population, int id)
        {
            return population.TryGetValue(id, out var a) && !string.IsNullOrEmpty(a.Title) ? a.Title : $"#{id}";
        }

        /// <summary>
        /// A node's set identity is its key, falling back to its title when the key is null or
        /// empty, so two untitled keyless nodes share one identity.
        /// </summary>
        private static string NodeKeyOf(DependencyNode n) => !string.IsNullOrEmpty(n.Key) ? n.Key : n.Title;

        // =================================================================================================================
        // The SET-GRAIN compile. Same composition, but a NODE's identity is the SET (its key, else its title — never its
        // members). The activity-grain Compile() above is unchanged. Critical path runs on the set network as declared.
        // =================================================================================================================

        /// <summary>The SET-GRAIN composition of the active maps. A node's identity is the SET (its key, else its title — never its members).</summary>
        public static CompiledSetNetwork CompileSetGrain(IReadOnlyDictionary<int, DependencyActivity> population,
            IEnumerable<DependencyMap> maps)
        {
            population ??= new Dictionary<int, DependencyActivity>();
            var activeMaps = (maps ?? Enumerable.Empty<DependencyMap>()).Where(m => m.IsActive).ToList();

            // Compose the members of EVERY same-keyed set across maps — never let the same key be two nodes.
            var membersByKey = new Dictionary<string, HashSet<int>>();
            var titleByKey = new Dictionary<string, string>();
            foreach (var map in activeMaps)
                foreach (var node in map.Nodes)
                {
                    var key = NodeKeyOf(node);
                    // The first map to introduce a key supplies its title; later same-keyed nodes
                    // only add members.
                    if (!membersByKey.TryGetValue(key, out var members)) { members = new HashSet<int>(); membersByKey[key] = members; titleByKey[key] = node.Title; }
                    foreach (var id in node.MemberIds) members.Add(id);
                }

            // Set-level edges: from each linker's named set-nodes (using THEIR own keys), plus the drawn links.
            var edges = new List<SetEdge>();
            foreach (var map in activeMaps)
            {
                // Set edges use each linker end's own key, whatever pattern it has; the pattern is
                // only carried on the edge, not applied.
                foreach (var linker in map.Linkers)
                    if (linker.Source != null && linker.Target != null)
                        edges.Add(new SetEdge(NodeKeyOf(linker.Source), NodeKeyOf(linker.Target), linker.Edge, linker.LagDays, linker.Pattern));

                // A drawn link between two activities lifts to a set-graph edge between the SETS those activities are in.
                foreach (var (a, b) in map.ExplicitEdges)
                    foreach (var ka in KeysContaining(membersByKey, a))
                        foreach (var kb in KeysContaining(membersByKey, b))
                            edges.Add(new SetEdge(ka, kb, EdgeKind.FS, 0, LinkPattern.SetToSet));
            }

            // One edge, not many: several maps echo one agreed relationship, so the same (from,to) pair collapses to one.
            // Self-loops dropped too. Order is preserved (first occurrence).
            edges = edges.Where(e => e.FromKey != e.ToKey)
                         .GroupBy(e => (e.FromKey, e.ToKey))
                         .Select(g => g.First())
                         .ToList();

            var keys = new HashSet<string>(membersByKey.Keys);

            bool cycle = DetectCycleKeyed(keys, edges);
            var findings = new List<NetworkFinding>();
            if (cycle)
                findings.Add(new NetworkFinding(FindingSeverity.Error, "Cycle across maps",
                    "The composed set-grain network has a loop (set A → … → set A). Often a cross-team conflict (one map says A→B, another B→A)."));

            // Gantt-style CPM: every set weighted 1 (even an empty one — it has to be placed in the order), except a GATE
            // WITH MEMBERS, weighted 0, which costs nothing but does take a place.
            var critical = cycle
                ? new HashSet<string>()
                : ComputeSetCriticalPath(keys, edges, k => membersByKey[k].Count > 0 && membersByKey[k].All(id => population.TryGetValue(id, out var a) && a.IsMilestone));

            var nodes = membersByKey.Select(kv =>
            {
                var members = kv.Value;
                int complete = members.Count(id => population.TryGetValue(id, out var a) && a.IsComplete);
                // An empty set reports 0% rather than dividing by zero. Example: 3 of 4 members
                // complete gives 75.
                double pct = members.Count == 0 ? 0 : 100.0 * complete / members.Count;
                bool isGate = members.Count > 0 && members.All(id => population.TryGetValue(id, out var a) && a.IsMilestone);
                return new SetNode(kv.Key, titleByKey[kv.Key], members.Count, pct, isGate, critical.Contains(kv.Key));
            }).ToList();

            return new CompiledSetNetwork { Nodes = nodes, Edges = edges, Findings = findings, HasCycle = cycle, CriticalPathKeys = critical };
        }

        /// <summary>One node's internals: the members of every same-keyed node across the active maps, the edges of every
        /// linker touching the node resolved at member grain plus the members' own drawn links, split into the edges
        /// between members and the edges crossing the node's boundary.</summary>
        public static DrilledSubNetwork DrillNode(IReadOnlyDictionary<int, DependencyActivity> population,
            IEnumerable<DependencyMap> maps, string nodeKey)
        {
            population ??= new Dictionary<int, DependencyActivity>();
            var activeMaps = (maps ?? Enumerable.Empty<DependencyMap>()).Where(m => m.IsActive).ToList();

            string KeyOf(int id) => population.TryGetValue(id, out var a) ? a.Key : "";
            int OrderOf(int id) => population.TryGetValue(id, out var a) ? a.Order : 0;

            // Members are pooled from every same-keyed node across active maps, matching the
            // set-grain compile.
            var members = new HashSet<int>();
            foreach (var map in activeMaps)
                foreach (var n in map.Nodes)
                    if (NodeKeyOf(n) == nodeKey)
                        foreach (var id in n.MemberIds) members.Add(id);

            // Edges from every linker that touches this node, resolved at member grain, plus the members' own drawn links
            // whose both ends are in the population.
            var edges = new List<CompiledEdge>();
            var findings = new List<NetworkFinding>();
            foreach (var map in activeMaps)
            {
                // Linker resolution here still appends unmatched-end findings, but those findings
                // are not returned.
                foreach (var linker in map.Linkers)
                    if (linker.Source != null && linker.Target != null &&
                        (NodeKeyOf(linker.Source) == nodeKey || NodeKeyOf(linker.Target) == nodeKey))
                        ResolveLinker(map, linker, edges, findings, KeyOf, OrderOf);

                // A drawn link qualifies if either end is a member, so boundary links are kept.
                foreach (var (a, b) in map.ExplicitEdges)
                    if (members.Contains(a) || members.Contains(b))
                        if (population.ContainsKey(a) && population.ContainsKey(b))
                            edges.Add(new CompiledEdge(a, b, EdgeKind.FS, 0));
            }

            // Dedupe the linker-derived edges too — self-loops dropped, one edge per (from,to), first occurrence kept —
            // and keep only the edges that touch a member.
            edges = edges.Where(e => e.From != e.To)
                         .GroupBy(e => (e.From, e.To))
                         .Select(g => g.First())
                         .Where(e => members.Contains(e.From) || members.Contains(e.To))
                         .ToList();

            return new DrilledSubNetwork
            {
                NodeKey = nodeKey,
                MemberIds = members,
                InternalEdges = edges.Where(e => members.Contains(e.From) && members.Contains(e.To)).ToList(),
                BoundaryEdges = edges.Where(e => members.Contains(e.From) ^ members.Contains(e.To)).ToList(),
            };
        }

        private static IEnumerable<string> KeysContaining(Dictionary<string, HashSet<int>> membersByKey, int activityId)
            => membersByKey.Where(kv => kv.Value.Contains(activityId)).Select(kv => kv.Key);

        private static bool DetectCycleKeyed(HashSet<string> keys, List<SetEdge> edges)
        {
            var indegree = keys.ToDictionary(k => k, _ => 0);
            var adjacency = keys.ToDictionary(k => k, _ => new List<string>());
            foreach (var e in edges)
            {
                if (!indegree.ContainsKey(e.ToKey) || !adjacency.ContainsKey(e.FromKey)) continue;
                indegree[e.ToKey]++;
                adjacency[e.FromKey].Add(e.ToKey);
            }

            var queue = new Queue<string>(indegree.Where(kv => kv.Value == 0).Select(kv => kv.Key));
            int sorted = 0;
            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                sorted++;
                foreach (var next in adjacency[n])
                {
                    indegree[next]--;
                    if (indegree[next] == 0) queue.Enqueue(next);
                }
            }

            // Same rule as the activity-grain check: any set left unsorted lies on or behind a
            // loop.
            return sorted != keys.Count;
        }

        private static HashSet<string> ComputeSetCriticalPath(HashSet<string> keys, List<SetEdge> edges, Func<string, bool> isGateSet)
        {
            // With no sets there is nothing to schedule, so the empty set is returned without
            // calling the shared calculator.
            if (keys.Count == 0) return new HashSet<string>();
            // CriticalPath works on int ids, so each key gets a positional id starting at 1.
            // Example: keys {"Design","Build"} map to 1 and 2, and keyById turns result ids back
            // into keys.
            var idByKey = keys.Select((k, i) => (k, i + 1)).ToDictionary(t => t.Item1, t => t.Item2);
            var keyById = idByKey.ToDictionary(kv => kv.Value, kv => kv.Key);

            var nodes = keys.Select(k => new CriticalPath.WPScheduleInput(idByKey[k], default, isGateSet(k) ? 0d : 1d)).ToList();
            // Every edge key must be in idByKey or the indexer throws. Linker ends whose key is
            // not a node key in any active map would reach here unmapped.
            var deps = edges.Select(e => new CriticalPath.DependencyInput(idByKey[e.FromKey], idByKey[e.ToKey], ToDependencyType(e.Edge), e.LagDays)).ToList();

            var result = CriticalPath.Calculate(nodes, deps);
            return result.CriticalPathIds.Select(id => keyById[id]).ToHashSet();
        }
    }
}
