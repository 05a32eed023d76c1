/*
 * Writes one rel-decoration link. It resolves the pipe and database target from the context and
 * the input's Target, then posts the current user, RelId and ObjId to the API. It checks the
 * response for faults before reporting a result.
 */
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using AE = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed class DecorateRelTool : IAETool<DecorateRelInput, bool>
{
    public string ToolId => "ae.rel.decorate";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "rel"];
    public string? BusyLabel(DecorateRelInput a) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(DecorateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();
        var resp = await api.Rel_Decorate_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target: target,
            data: new AE::Telbevex_L3_Operations_RelDecorateInput
            {
                UserTelbevexId = pipe.currentUser.id,
                RelId = input.RelId,
                ObjId = input.ObjId
            });
        ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Rel/Decorate");
        // The result is true only when the response's second item is non-null, so a null response
        // gives false if the fault check returns normally.
        return AEToolResult<bool>.Ok(resp?.Item2 is not null, new(ToolId));
    }
}
