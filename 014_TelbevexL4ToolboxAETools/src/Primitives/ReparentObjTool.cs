/*
 * Moves a set of child Objs under a new parent with one POST to the reparent endpoint, and returns
 * true once the response passes the fault check. The target is resolved through the tool context.
 * The new parent id is sent both as a separate call argument and inside the body, along with both
 * RtA values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// ChildIds may be null or empty, and both mean there is nothing to move; the two RtA values pass
/// through unchanged.
/// </summary>
public sealed record ReparentObjInput(
    int NewParentId,
    IReadOnlyList<int> ChildIds,
    int SourceRtA,
    int NewRtA,
    ToolDbTarget Target = default);

/// <summary>
/// Atomic Obj topology primitive — moves the given children under a new
/// parent in one round-trip. An empty child list succeeds without a call.
/// </summary>
public sealed class ReparentObjTool : IAETool<ReparentObjInput, bool>
{
    public string ToolId => "ae.obj.reparent";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "obj" };

    public string BusyLabel(ReparentObjInput _) => "Moving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        ReparentObjInput input, ToolContext ctx, CancellationToken ct)
    {
        // This check runs before the pipe is resolved, so ApiAsync is never awaited for an empty
        // move.
        if (input.ChildIds is null || input.ChildIds.Count == 0)
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();
        // ToList copies the read-only child list into the list type the request body holds.
        var res = await api.Obj_Reparent_POSTAsync(
            input.NewParentId,
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target,
            new Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_ObjReparentInput
            {
                NewParentId = input.NewParentId,
                ChildIds = input.ChildIds.ToList(),
                SourceRtA = input.SourceRtA,
                NewRtA = input.NewRtA,
            });

        ApiShim.ThrowIfFaulted(res?.Item1, "Primitives/Obj/Reparent");

        // Only the fault part of the response is read; reaching this line returns true without
        // inspecting anything else.
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
