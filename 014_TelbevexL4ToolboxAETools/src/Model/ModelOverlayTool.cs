/*
 * Fetches a model's per-element progress overlay from the Activity Exchange API and turns the
 * reply into toolbox records. ExecuteAsync takes the shared API pipeline from the tool context and
 * gets a client from it. It sends the current user, project and team ids together with the
 * requested blob file and optional time point. It checks the reply for a fault, then fills missing
 * fields with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Model;

/// <summary>
/// Reads a model's per-element progress overlay. Per-element status keyed by GlobalId. (Look-up only.)
/// </summary>
public sealed class ModelOverlayTool : IAETool<ModelOverlayInput, ModelOverlayResult>
{
    public string ToolId => "ae.model.overlay";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// ExecuteAsync reads AeApiPipeline from ctx.Services, so this pipeline must be registered
    /// before the tool runs.
    /// </summary>
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(ModelOverlayInput _) => "Reading progress for the model…";

    public async Task<AEToolResult<ModelOverlayResult>> ExecuteAsync(ModelOverlayInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var call = await api.Model_Overlay_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.BlobFileObjId, input.AsAtTicks, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, ct);
        ApiShim.ThrowIfFaulted(call?.Item1, "AE/Model/Overlay");
        // A null reply throws here, so a successful result always carries elements and a summary.
        var r = call?.Item2 ?? throw new InvalidOperationException("AE/Model/Overlay returned no result.");
        // Null fields get fixed defaults: GlobalId becomes "", StateClass becomes "none" and
        // ActivityIds becomes an empty list. A null Elements list also gives an empty list.
        var elements = r.Elements?.Select(e => new ModelElementStatus(
            e.GlobalId ?? "", e.ModelElementId, e.ThingId, e.StateClass ?? "none", e.Percent,
            e.ActivityCount, e.DoneCount, e.ActivityIds?.ToList() ?? new List<int>())).ToList() ?? new List<ModelElementStatus>();
        // If the summary is missing, all four counts become zero.
        var s = r.Summary;
        return AEToolResult<ModelOverlayResult>.Ok(new ModelOverlayResult(r.BlobFileObjId, r.AsAtTicks, elements,
            new ModelOverlaySummary(s?.None ?? 0, s?.NotStarted ?? 0, s?.InProgress ?? 0, s?.Done ?? 0)), new Telbevex.Base.TrafficRouterCallInfo($"{ToolId}"));
    }
}
