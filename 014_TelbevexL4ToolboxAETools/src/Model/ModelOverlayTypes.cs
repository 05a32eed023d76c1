/*
 * Lists models through the activity-exchange API pipeline and flattens them into plain records,
 * and declares the input and per-element status records for a model overlay. The list tool gets
 * the pipeline from the context services and calls the list endpoint with the pipeline's current
 * user, project and team. It fails if the response reports a fault or carries no result, then maps
 * each model to a list item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Model;

public sealed record ModelListItem(int BlobFileObjId, string FileName, long SizeBytes, int ElementCount, string Source);

public sealed record ModelListResult(int ModelsFolderId, List<ModelListItem> Models);

public sealed class ListModelsTool : IAETool<ListModelsInput, ModelListResult>
{
    public string ToolId => "ae.model.list";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// Declares the pipeline dependency that ExecuteAsync later resolves from ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(ListModelsInput _) => "Loading models…";

    public async Task<AEToolResult<ModelListResult>> ExecuteAsync(ListModelsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // Lists the models for the current user, project and team, always against the project's
        // database rather than a per-user one.
        var resp = await (await pipe.ApiAsync()).Model_List_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, ct);
        // Runs before the null-result check, so a faulted response raises its fault rather than
        // "no result".
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Model/List");
        var r = resp?.Item2 ?? throw new InvalidOperationException("AE/Model/List returned no result.");
        // A missing Models collection gives an empty list, and a null Source gives an empty
        // string.
        var models = r.Models?.Select(m => new ModelListItem(m.BlobFileObjId, m.FileName, m.SizeBytes, m.ElementCount, m.Source ?? "")).ToList() ?? new();
        return AEToolResult<ModelListResult>.Ok(new ModelListResult(r.ModelsFolderId, models), new TrafficRouterCallInfo(ToolId));
    }
}

public sealed record ModelOverlayInput(int BlobFileObjId, long? AsAtTicks = null);

public sealed record ModelElementStatus(
    string GlobalId,
    int ModelElementId,
    int ThingId,
    string StateClass,
    double Percent,
    int ActivityCount,
    int DoneCount,
    List<int> ActivityIds);
