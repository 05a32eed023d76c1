using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

// Input and per-object result for resolving the folder hierarchies of many things.
public sealed record ThingHierarchiesManyInput(
    IReadOnlyList<int> ObjIds,
    ToolDbTarget Target = ToolDbTarget.Kedge,
    int MaxDepth = 12);

/// <summary>
/// There is one result per requested id, and Paths may be empty when no folder contains the object.
/// </summary>
public sealed record ThingHierarchiesResult(
    int ObjId,
    IReadOnlyList<KedgeHierarchyPath> Paths);
