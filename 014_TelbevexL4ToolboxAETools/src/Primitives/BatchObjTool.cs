using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Batch Obj retrieval — POST /Obj_GetBatch. One round-trip for N Ids. Replaces the
/// per-id loops in legacy code.
///
/// Returned list preserves order of input ids; missing ids are skipped (no nulls in
/// the result list). Type is List&lt;Obj&gt; (not IList).
/// </summary>
public sealed class BatchObjTool : IAETool<BatchObjInput, List<Obj>>
{
    public string ToolId => "ae.obj.batch";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "obj" };

    public string BusyLabel(BatchObjInput a) => "Loading...";

    public async Task<AEToolResult<List<Obj>>> ExecuteAsync(BatchObjInput input, ToolContext ctx, CancellationToken ct)
    {
        List<Obj> result = new();
        // Non-positive ids are dropped, but duplicates are kept, so an id listed twice is sent
        // twice and appears twice in the result.
        List<int> ids = (input.Ids ?? Array.Empty<int>()).Where(id => id > 0).ToList();
        if (ids.Count == 0)
            return AEToolResult<List<Obj>>.Ok(result, new(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        ActivityExchangeApiClient api = await pipe.ApiAsync();
        var reply = await api.Obj_GetBatch_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: target,
            body: new Telbevex_L3_Operations_ObjGetManyInput
            {
                Ids = ids
            });

        ApiShim.ThrowIfFaulted(reply?.Item1, "Primitives/Obj/Batch");

        // Server returns GenericObj items; convert each to legacy Obj and bucket by id
        // so we can preserve the input order in the result list.
        Dictionary<int, Obj> byId = new(ids.Count);
        // A null payload gives an empty list, not an error, once the fault check has passed.
        if (reply?.Item2 is not null)
        {
            foreach (var g in reply.Item2)
            {
                Obj? o = ApiShim.ToLegacyObjFromGeneric(g);
                // Later items overwrite earlier ones with the same id, and items that fail
                // conversion are dropped silently.
                if (o is not null) byId[o.id] = o;
            }
        }

        // The output follows the filtered input order, not the server's order; ids with no
        // converted object are skipped, so the result never contains null.
        foreach (int id in ids)
            if (byId.TryGetValue(id, out Obj? o))
                result.Add(o);

        return AEToolResult<List<Obj>>.Ok(result, new(ToolId));
    }
}
