using System;
using System.Collections.Generic;

namespace Telbevex.Base.Business;

/// <summary>One network node — carries the set key it came from and the member ids that roll up.</summary>
public sealed class DependencyNode
{
    public string Title { get; init; } = "";
    public string Key   { get; init; } = "";
    public IReadOnlyList<int> MemberIds { get; init; } = Array.Empty<int>();
}

/// <summary>One auto-link rule: pair source nodes with target nodes by a match pattern.</summary>
public sealed class DependencyLinker
{
    /// <summary>
    /// Source has no initializer, so it is null unless set at construction; the same holds for
    /// Target.
    /// </summary>
    public DependencyNode Source { get; init; }
    public DependencyNode Target { get; init; }
    public LinkPattern Pattern   { get; init; }
    public EdgeKind Edge         { get; init; }
    /// <summary>
    /// Lag in whole days, carried unchanged onto every edge this rule activates.
    /// </summary>
    public int LagDays           { get; init; }
    /// <summary>Shared key for matching/scope-component patterns (default "key").</summary>
    public string MatchKeyName   { get; init; } = "key";
}

/// <summary>The dependency map template — an ordered collection of SETS with linkers (the COLLECTION level), as against a
/// <see cref="CompiledNetwork"/>, which is the specific built INSTANCE at one scope (the DOMAIN level).</summary>
public sealed class DependencyMap
{
    public string Name { get; init; } = "";
    /// <summary>
    /// New maps are active unless a caller turns this off.
    /// </summary>
    public bool IsActive { get; init; } = true;
    /// <summary>
    /// Node order matters: ExplicitEdges refer to nodes by their integer position here.
    /// </summary>
    public IReadOnlyList<DependencyNode> Nodes { get; init; } = Array.Empty<DependencyNode>();
    public IReadOnlyList<DependencyLinker> Linkers { get; init; } = Array.Empty<DependencyLinker>();
    /// <summary>
    /// Pairs are integer ids, not set keys, so they do not go through the linker patterns.
    /// </summary>
    public IReadOnlyList<(int From, int To)> ExplicitEdges { get; init; } = Array.Empty<(int, int)>();
}
