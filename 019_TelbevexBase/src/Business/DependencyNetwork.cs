using System;
using System.Collections.Generic;

namespace Telbevex.Base.Business;

/// <summary>One compiled edge between two nodes.</summary>
public sealed record CompiledEdge(int From, int To, EdgeKind Edge, int LagDays);

/// <summary>A network-level finding (cycle, critical path, …).</summary>
public sealed record NetworkFinding(FindingSeverity Severity, string Title, string Detail);

/// <summary>
/// A compiled dependency linker network — the domain form: nodes, typed edges
/// projected from the set mapping, plus network-level findings.
/// </summary>
public sealed class CompiledNetwork
{
    /// <summary>
    /// When true, CriticalPathIds may not describe a real longest path, since a cycle has none.
    /// </summary>
    public bool HasCycle { get; init; }
    public IReadOnlyList<CompiledEdge> Edges { get; init; } = Array.Empty<CompiledEdge>();
    /// <summary>
    /// A read-only collection rather than a list, so callers should not rely on any node order.
    /// </summary>
    public IReadOnlyCollection<int> NodeIds { get; init; } = Array.Empty<int>();
    public IReadOnlyList<NetworkFinding> Findings { get; init; } = Array.Empty<NetworkFinding>();
    /// <summary>Node ids on the longest dependency path.</summary>
    public IReadOnlyCollection<int> CriticalPathIds { get; init; } = Array.Empty<int>();
}

/// <summary>
/// COLLECTION-level (template) record. A compiled set-mapping — the <see cref="DependencyMap"/> template
/// run: one <see cref="SetNode"/> per node of the map and one <see cref="SetEdge"/> per activated linker.
/// </summary>
public sealed record SetNode(string Key, string Title, int MemberCount, double RollupPercent,
    bool IsGate, bool IsCriticalPath);
/// <summary>One activated linker edge between two sets (key refs), carrying its pattern + lag.</summary>
public sealed record SetEdge(string FromKey, string ToKey, EdgeKind Edge, int LagDays, LinkPattern Pattern);

/// <summary>The compiled <see cref="DependencyMap"/> template — every node and every activated linker
/// edge (collection level; the per-domain materialization is <see cref="CompiledNetwork"/>).</summary>
public sealed class CompiledSetNetwork
{
    /// <summary>
    /// Set-level cycle flag, kept apart from the per-domain CompiledNetwork.HasCycle.
    /// </summary>
    public bool HasCycle { get; init; }
    public IReadOnlyList<SetNode> Nodes { get; init; } = Array.Empty<SetNode>();
    public IReadOnlyList<SetEdge> Edges { get; init; } = Array.Empty<SetEdge>();
    public IReadOnlyList<NetworkFinding> Findings { get; init; } = Array.Empty<NetworkFinding>();
    /// <summary>Keys on the longest set-path.</summary>
    public IReadOnlyCollection<string> CriticalPathKeys { get; init; } = Array.Empty<string>();
}

/// <summary>The internal link-network of one node down to its iteration list (drill-down level).</summary>
public sealed class DrilledSubNetwork
{
    public string NodeKey { get; init; } = "";
    public IReadOnlyCollection<int> MemberIds { get; init; } = Array.Empty<int>();
    /// <summary>
    /// Internal edges have both ends in MemberIds; BoundaryEdges are meant to have one end outside
    /// it.
    /// </summary>
    public IReadOnlyList<CompiledEdge> InternalEdges { get; init; } = Array.Empty<CompiledEdge>();
    public IReadOnlyList<CompiledEdge> BoundaryEdges { get; init; } = Array.Empty<CompiledEdge>();
}
