/*
 * Fetches system attributes for many objects of one type in a single batch call and returns them
 * keyed by object id. Input ids are cleaned before any request is made, and an empty cleaned list
 * returns an empty dictionary. Each returned item is converted using the input's ObjTypeId, not a
 * type taken from the response.
 */
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using G = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record GetObjSystemAttsManyInput(IReadOnlyList<int> ObjIds, int ObjTypeId,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// Primitives/Data/SystemAttsBatch.
/// </summary>
public sealed class GetObjSystemAttsManyTool : IAETool<GetObjSystemAttsManyInput, Dictionary<int, List<DataAtt>>>
{
    public string ToolId => "ae.obj.system-atts-many";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];

    public string BusyLabel(GetObjSystemAttsManyInput a) => "Loading...";

    public async Task<AEToolResult<Dictionary<int, List<DataAtt>>>> ExecuteAsync(GetObjSystemAttsManyInput input, ToolContext ctx, CancellationToken ct)
    {
        var result = new Dictionary<int, List<DataAtt>>();
        // A null list counts as empty, and non-positive and repeated ids are dropped, so for
        // example [5, 0, 5, -2, 9] is sent as [5, 9].
        var ids = (input.ObjIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToList();
        if (ids.Count == 0)
            return AEToolResult<Dictionary<int, List<DataAtt>>>.Ok(result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await pipe.ApiAsync();
        G.Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_ObjSystemAttsList r;
        r = await client.Data_GetSystemAttsBatch_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            target,
            new G.Telbevex_L3_Operations_DataGetSystemAttsManyInput
            {
                ObjIds = ids,
                ObjTypeId = input.ObjTypeId
            });
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Data/SystemAttsBatch");
        // A null payload leaves the dictionary empty rather than failing.
        if (r?.Item2 is not null)
        {
            foreach (var item in r.Item2)
            {
                // Null items and non-positive ids are skipped. Ids the server omits are absent
                // from the result, not mapped to empty lists.
                if (item is null || item.ObjId <= 0) continue;
                // The indexer assigns, so a later item with the same ObjId replaces an earlier one
                // instead of throwing.
                result[item.ObjId] = ApiShim.ToLegacyDataAttsFromSystemAtts(item.SystemAtts, input.ObjTypeId);
            }
        }
        return AEToolResult<Dictionary<int, List<DataAtt>>>.Ok(result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
