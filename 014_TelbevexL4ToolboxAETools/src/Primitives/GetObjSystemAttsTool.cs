/*
 * Fetches the system attributes of a single object. A non-positive id returns an empty list.
 * Otherwise the tool resolves a pipe and POSTs the object id and type id to
 * Primitives/Data/SystemAtts. It then checks the status and converts the payload to DataAtts using
 * the requested type id.
 */
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record GetObjSystemAttsInput(int ObjId, int ObjTypeId,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// Primitives/Data/SystemAtts.
/// </summary>
public sealed class GetObjSystemAttsTool : IAETool<GetObjSystemAttsInput, List<DataAtt>>
{
    public string ToolId => "ae.obj.system-atts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];

    public string BusyLabel(GetObjSystemAttsInput a) => "Loading...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(GetObjSystemAttsInput input, ToolContext ctx, CancellationToken ct)
    {
        if (input.ObjId <= 0)
            return AEToolResult<List<DataAtt>>.Ok([], new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await pipe.ApiAsync();
        // The target comes before the request body here, and the object id travels inside the body
        // rather than as a separate argument.
        var r = await client.Data_GetSystemAtts_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_DataGetSystemAttsInput
            {
                ObjId = input.ObjId,
                ObjTypeId = input.ObjTypeId
            });
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Data/SystemAtts");
        // The converter receives the input's ObjTypeId, the same way the batch tool does.
        return AEToolResult<List<DataAtt>>.Ok(
            ApiShim.ToLegacyDataAttsFromSystemAtts(r?.Item2, input.ObjTypeId),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
