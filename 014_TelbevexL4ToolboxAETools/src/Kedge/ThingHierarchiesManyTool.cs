using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

/// <summary>
/// Reverse hierarchy for MANY things: one batched containment climb (parent and object
/// reads are chunked into batched calls) + ONE shared folder-name lookup, then the pure
/// pathing per object.
/// </summary>
public sealed class ThingHierarchiesManyTool : IAETool<ThingHierarchiesManyInput, List<ThingHierarchiesResult>>
{
    private const int BatchSize = 1000;

    public string ToolId => "ae.kedge.thing-hierarchies-many";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["composite", "kedge", "hierarchy"];

    public string BusyLabel(ThingHierarchiesManyInput a) => "Loading hierarchies...";

    public async Task<AEToolResult<List<ThingHierarchiesResult>>> ExecuteAsync(
        ThingHierarchiesManyInput input, ToolContext ctx, CancellationToken ct)
    {
        var callinfo = new TrafficRouterCallInfo(ToolId);
        var result = new List<ThingHierarchiesResult>();

        // Non-positive and duplicate ids are dropped before any call, so each root appears once in
        // the result; the result follows the first-seen order of the cleaned ids.
        var ids = (input.ObjIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToList();
        // Empty or all-invalid input returns an empty list without resolving the pipe or touching
        // the api.
        if (ids.Count == 0)
            return AEToolResult<List<ThingHierarchiesResult>>.Ok(result, callinfo);

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        var ancestry = await KedgeContainmentWalk.ClimbManyAsync(ids, input.MaxDepth,

            // Parents: ONE batched call per chunk of child ids, parent→child edges folded
            // back from the batch response. Edge = {C=child, P=parent}.
            async (childIds, token) =>
            {
                var edges = new List<(int Child, int Parent)>();
                // Each chunk holds at most BatchSize ids; 2500 children become three calls of
                // 1000, 1000 and 500.
                foreach (var group in childIds.Chunk(BatchSize))
                {
                    token.ThrowIfCancellationRequested();
                    var resp = await api.Rel_ParentsByChildBatch_POSTAsync(
                        untrusted_user_id: pipe.currentUser.id, proj_id: pipe.proj_id, teamTelbevex_id: pipe.teamTelbevex_id,
                        target: target,
                        parameters: new Telbevex_L3_Operations_RelGetParentsByChildInput
                        {
                            ChildIds = group.ToList(),
                            RelTypeId = 1,
                        });
                    ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Rel/ParentsByChildBatch");
                    // Edges with a zero or negative end are discarded so the climb never walks to
                    // a non-node.
                    edges.AddRange(ApiShim.ToLegacyRels(resp?.Item2)
                        .Where(r => r.idP > 0 && r.idC > 0)
                        .Select(r => (r.idC, r.idP)));
                }
                // Distinct collapses the same child/parent pair returned by more than one chunk.
                return edges.Distinct().ToList();
            },

            // Objs: metadata for every discovered node across all roots, chunked the same way.
            async (objIds, token) =>
            {
                var refs = new List<KedgeObjRef>();
                foreach (var group in objIds.Chunk(BatchSize))
                {
                    token.ThrowIfCancellationRequested();
                    // Chunks are read one after another, not in parallel, so only one batch is in
                    // flight at a time.
                    var objs = await KedgeContainment.GetObjsAsync(api, pipe, target, group, token);
                    refs.AddRange(objs.Select(o => new KedgeObjRef(o.id, (int)o.A, o.D)));
                }
                return refs;
            },
            ct);

        // One SHARED folder-name map for all the requested roots, keyed by folder id.
        var folderNames = ancestry.Folders.ToDictionary(f => f.Id, f => f.Name);

        // Paths are built per requested id from the one shared ancestry, so no further server
        // calls happen here.
        foreach (var objId in ids)
            result.Add(new ThingHierarchiesResult(
                objId,
                KedgeContainmentWalk.BuildPaths(objId, ancestry, input.MaxDepth, folderNames)));

        return AEToolResult<List<ThingHierarchiesResult>>.Ok(result, callinfo);
    }
}
