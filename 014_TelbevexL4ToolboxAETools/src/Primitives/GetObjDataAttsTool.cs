/*
 * Loads the data attributes of one object from AE/Obj/DataAtts. The input carries the object id,
 * two selectors passed straight to the call, and a database target that defaults to AE. The tool
 * resolves a pipe, sends the pipe's user, project and team ids with the input values, checks the
 * status, and converts the payload to legacy DataAtt objects.
 */
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record GetObjDataAttsInput(int ObjId, int RtA, int Category,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// AE/Obj/DataAtts; mapping in <see cref="ApiShim.ToLegacyDataAttListFromTelbevexDto"/>.
/// </summary>
public sealed class GetObjDataAttsTool : IAETool<GetObjDataAttsInput, List<DataAtt>>
{
    public string ToolId => "ae.obj.data-atts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj", "data"];

    public string BusyLabel(GetObjDataAttsInput a) => "Loading...";

    public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(GetObjDataAttsInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive id returns an empty list without a request.
        if (input.ObjId <= 0)
            return AEToolResult<List<DataAtt>>.Ok([], new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await pipe.ApiAsync();
        // The ids come first and the target comes last here, which differs from the
        // Primitives/Data calls.
        var r = await client.Obj_DataAtts_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.ObjId, input.RtA, input.Category,
            target);
        ApiShim.ThrowIfFaulted(r?.Item1, "AE/Obj/DataAtts");
        // The null-conditional access hands the converter null when the response itself is null.
        return AEToolResult<List<DataAtt>>.Ok(
            ApiShim.ToLegacyDataAttListFromTelbevexDto(r?.Item2),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
