/*
 * Undecorates a Rel by its id through the server's Undecorate endpoint and returns the number of
 * rows deleted. The session and database target come from PrimitivePipe.Resolve, a faulted
 * response throws, and a missing count becomes 0.
 */
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Primitive tool: undecorate of a Rel. Returns the number of rows deleted.
/// </summary>
public sealed class UndecorateRelTool : IAETool<UndecorateRelInput, int>
{
    public string ToolId => "ae.rel.undecorate";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[]? Tags => ["ae", "primitive", "rel"];

    public string? BusyLabel(UndecorateRelInput input) => "Removing...";

    public async Task<AEToolResult<int>> ExecuteAsync(UndecorateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        (var session, var dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await session.ApiAsync();
        var response = await api.Rel_Undecorate_POSTAsync(
            session.currentUser.id,
            session.proj_id,
            session.teamTelbevex_id,
            dbTarget,
            new global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_RelUndecorateInput
            {
                // The current user's id is sent twice: once as a call argument and again inside
                // the body as UserTelbevexId.
                UserTelbevexId = session.currentUser.id,
                RelId     = input.RelId,
            });
        Telbevex.L4.Toolbox.Shims.ApiShim.ThrowIfFaulted(response?.Item1, "Primitives/Rel/Undecorate");
        var rowsDeleted = response?.Item2?.RowsDeleted;
        // A result of zero covers both a call that deleted nothing and a response with no body or
        // count, so callers cannot tell these cases apart.
        return AEToolResult<int>.Ok(rowsDeleted ?? 0, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
