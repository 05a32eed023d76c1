/*
 * Deletes one object through the primitives API. It resolves a pipe and database target from the
 * tool context, gets a client from the pipe, and sends the delete with the object id and the
 * pipe's user, project and team ids. The response status goes to ApiShim.ThrowIfFaulted before the
 * tool reports true.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Delete Obj via <see cref="PrimitivePipe"/> + ApiShim.
/// </summary>
public sealed class DeleteObjTool : IAETool<DeleteObjInput, bool>
{
    public string ToolId => "ae.obj.delete";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "obj"];

    public string BusyLabel(DeleteObjInput a) => "Deleting...";
    public string? ConfirmPrompt(DeleteObjInput a) => null;

    public async Task<AEToolResult<bool>> ExecuteAsync(DeleteObjInput input, ToolContext ctx, CancellationToken ct)
    {
        // Ids of zero or below skip the request and still report true, so a caller cannot tell
        // them apart from a completed delete.
        if (input.Id <= 0)
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await pipe.ApiAsync();
        var r = await client.PrimitivesObj_Delete_DELETEAsync(
            input.Id,
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            target);
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Obj/Delete");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
