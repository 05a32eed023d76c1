/*
 * Fetches a complete pivot tree from the AE Pivot/Loaded endpoint for the current user, project
 * and team held by the AE pipeline, and returns it converted to the legacy PivotTree type.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session; 
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// PivotTreeId is the only caller-supplied value; the rest of the call's scope comes from the
/// pipeline.
/// </summary>
public sealed record LoadFullPivotTreeInput(int PivotTreeId);

public sealed class LoadFullPivotTreeTool : IAETool<LoadFullPivotTreeInput, PivotTree>
{
    public string ToolId => "ae.pivot.load-full-tree";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(LoadFullPivotTreeInput _) => "Loading pivot tree...";

    public async Task<AEToolResult<PivotTree>> ExecuteAsync(
        LoadFullPivotTreeInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var pivotTreeCall = await api.Pivot_Loaded_GETAsync(
            input.PivotTreeId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // The fault check runs before conversion, so a faulted call never reaches
        // ToLegacyPivotTree.
        ApiShim.ThrowIfFaulted(pivotTreeCall?.Item1, "AE/Pivot/Loaded");
        // The payload is handed over even when the response or its payload is null; what comes
        // back then is up to ToLegacyPivotTree.
        return AEToolResult<PivotTree>.Ok(
            ApiShim.ToLegacyPivotTree(pivotTreeCall?.Item2),
            new TrafficRouterCallInfo(ToolId));
    }
}
