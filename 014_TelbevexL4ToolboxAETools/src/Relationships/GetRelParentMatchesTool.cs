using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;                  // Helpers.SplitList<T>
using Telbevex.Base.CompositeObjects; // Tier1
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// Batched sibling of <c>get-rel-parent-matches-slow</c>
/// (<see cref="Telbevex.L4.Toolbox.AE.Tools.Primitives.GetRelParentMatchesSlowTool"/>).
/// </summary>
/// <remarks>
/// <para>
/// Composite: one L4 tool wraps a batched primitive pair (the C# analog of an sp-chain).
/// Must stay byte-equivalent to the slow tool for a given id set and link layout — this is
/// what the cross-stack equivalence gate (TS 'sp_Rel_GetParentMatches' vs .NET) checks.
/// </para>
/// <para>
/// Two locked batch findings: &gt;150-id RECURSIVE CTEs return empty — SplitList chunks every
/// step; and the batched parent-by-child endpoint needs an EXPLICIT rt (0 = all types), not
/// null. Link order is relationship-query order across the chunked calls, null-child rows are
/// dropped (not yielded as null) — both in step with the slow path.
/// </para>
/// </remarks>
public sealed class GetRelParentMatchesTool
    : IAETool<GetRelParentMatchesInput, List<Tier1>>
{
    public string ToolId => "ae.rel.get-parent-matches";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;

    public Type[]? RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(GetRelParentMatchesInput i) => "Loading rel parent matches...";

    public async Task<AEToolResult<List<Tier1>>> ExecuteAsync(
        GetRelParentMatchesInput input, ToolContext ctx, CancellationToken ct)
    {
        var result = new List<Tier1>();
        // A null or empty child list returns an empty result with no api call.
        if (input.IdCs == null || input.IdCs.Count == 0)
            return AEToolResult<List<Tier1>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        const Telbevex_Api_ActivityExchange_Infrastructure_DbTarget target = Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6;

        // SplitList: the recursive CTE returns EMPTY for > 150 child ids — never send more,
        // each <=150-id call runs its own recursion. Mirrors the slow tool's MSSQL _150 chunking.
        // The parent-by-child endpoint requires an EXPLICIT rt (null returns nothing).
        var links = new List<Rel>();
        // Chunks of at most 150. For example, 320 child ids become calls of 150, 150 and 20, and
        // links accumulate in call order.
        foreach (var chunk in Telbevex.Base.Helpers.SplitList(input.IdCs, 150))
        {
            if (chunk == null || chunk.Count == 0) continue;
            var rels = await api.Rel_ParentsByChildBatch_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
                new Telbevex_L3_Operations_RelGetParentsByChildInput { ChildIds = chunk.ToList(), RelTypeId = input.RtA });
            // A fault in any chunk throws, so links gathered from earlier chunks are discarded.
            ApiShim.ThrowIfFaulted(rels?.Item1, "Primitives/Rel/ParentsByChildBatch");
            if (rels?.Item2 != null)
                foreach (var generic in rels.Item2)
                {
                    var legacy = ApiShim.ToLegacyRelFromGeneric(generic);
                    if (legacy != null) links.Add(legacy);
                }
        }
        // Return early so no object call is made when nothing links.
        if (links.Count == 0)
            return AEToolResult<List<Tier1>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        // One batched Obj_GetBatch for every distinct parent — the map kills the parent N+1.
        var objById = new Dictionary<int, Obj>();
        // Distinct, so a parent shared by many links is fetched once. Non-positive parent ids are
        // never requested.
        var parentIds = links.Select(r => r.idP).Where(id => id > 0).Distinct().ToList();
        // Chunk the parent-object batch too: the maps / built-in-enum tables behind a big-type
        // Obj_GetBatch land in tempdb, so a > 150-id call can overflow it (flaky 'consumed') —
        // mirrors the child-side chunking above and the slow tool's MSSQL _150 suffix.
        foreach (var chunk in Telbevex.Base.Helpers.SplitList(parentIds, 150))
        {
            if (chunk == null || chunk.Count == 0) continue;
            var objBatch = await api.Obj_GetBatch_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
                new Telbevex_L3_Operations_ObjGetManyInput { Ids = chunk.ToList() });
            ApiShim.ThrowIfFaulted(objBatch?.Item1, "Primitives/Obj/Batch");
            if (objBatch?.Item2 != null)
                foreach (var generic in objBatch.Item2)
                {
                    var legacy = ApiShim.ToLegacyObjFromGeneric(generic);
                    // A repeated id across chunks overwrites the earlier object. Null conversions
                    // leave the parent unresolved.
                    if (legacy != null) objById[legacy.id] = legacy;
                }
        }

        // Iterating the links keeps relationship order. A parent linked several times yields one
        // Tier1 per link, all sharing the same Obj instance. Links whose parent did not load are
        // dropped.
        foreach (var rel in links)
            if (objById.TryGetValue(rel.idP, out var o))
                result.Add(new Tier1 { rel0 = rel, o1 = o, hasChildren = false });

        return AEToolResult<List<Tier1>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
