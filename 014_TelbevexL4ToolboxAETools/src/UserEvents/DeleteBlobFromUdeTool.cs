/*
 * Sends a delete for one blob attached to a UDE, identified by the input's blob, UDE and team AE
 * ids together with the pipeline's user, project and team. Only the reply's status item is checked
 * through ApiShim.ThrowIfFaulted, and the reply body is never read.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.UserEvents;

/// <summary>Write: <c>Blob_DeleteFromUde_DELETE</c>. Removes a blob attachment
/// from its parent UDE.</summary>
public sealed record DeleteBlobFromUdeInput(int TeamAEId, int UdeId, int BlobFileId);

public sealed class DeleteBlobFromUdeTool : IAETool<DeleteBlobFromUdeInput, bool>
{
    public string ToolId => "ae.user-events.delete-blob";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(DeleteBlobFromUdeInput a) => "Removing attachment...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        DeleteBlobFromUdeInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        // Targets DbTarget.V6, like the create tool in this folder.
        var output = await client.Blob_DeleteFromUde_DELETEAsync(
            blobFileId: input.BlobFileId,
            udeId: input.UdeId,
            teamAeId: input.TeamAEId,
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamId: pipe.teamTelbevex_id,
            target: DbTarget.V6);
        // A fault surfaces as an exception here. The true returned next only means the call came
        // back without a fault, not a value read from the reply.
        ApiShim.ThrowIfFaulted(output?.Item1, "AE/Blob/DeleteFromUde");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
