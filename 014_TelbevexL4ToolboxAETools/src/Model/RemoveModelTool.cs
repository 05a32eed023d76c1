/*
 * Deletes one model, given its blob file object id, through a single Activity Exchange call
 * against the V6 database target. The returned counts, file name, flags and notes are then copied
 * into a RemoveModelResult. The API client comes from the AeApiPipeline service, which the tool
 * declares as a required pipeline.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Model;

/// <summary>AE/Model/Remove — delete one model together with its elements and their links
/// to things. Takes the model's blob file objid directly.</summary>
public sealed class RemoveModelTool : IAETool<RemoveModelInput, RemoveModelResult>
{
    public string ToolId => "ae.model.remove";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => true;

    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(RemoveModelInput a) => "Removing the model…";

    public string ConfirmPrompt(RemoveModelInput a) =>
        "Remove this model? Its elements and their links to things are deleted with it. "
        + "The things themselves are not changed.";

    public async Task<AEToolResult<RemoveModelResult>> ExecuteAsync(
        RemoveModelInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipe comes from the registered AeApiPipeline service rather than from
        // PrimitivePipe.Resolve, so no target is chosen from the input.
        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_RemoveModelOutput? result =
            await api.Model_Remove_POSTAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.BlobFileObjId,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, ct);

        ApiShim.ThrowIfFaulted(result?.Item1, "AE/Model/Remove");
        // A faulted call throws first. A missing payload then also throws, so data is never null
        // below.
        Telbevex_L3_Operations_AE_Model_RemoveModelOutput? data = result?.Item2
            ?? throw new InvalidOperationException("AE/Model/Remove returned no result.");

        return AEToolResult<RemoveModelResult>.Ok(
            new RemoveModelResult(
                data.BlobFileObjId, data.FileName, data.ElementsRemoved, data.RelationsRemoved,
                data.ManifestEntryRemoved, data.BytesDeleted, data.BlobFileRemoved,
                data.Notes?.ToList() ?? new List<string>()),
            new TrafficRouterCallInfo(ToolId));
    }
}
