/*
 * Asks the AE ruleset endpoint to resync the pivot table for the current user, project and team,
 * and reports success as a plain true.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session; 
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// Carries no data: every argument of the resync call comes from the pipeline's session state.
/// </summary>
public sealed record RefreshPivotTableInput;

public sealed class RefreshPivotTableTool : IAETool<RefreshPivotTableInput, bool>
{
    public string ToolId => "ae.pivot.refresh";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(RefreshPivotTableInput _) => "Refreshing pivot table...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        RefreshPivotTableInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // A fault reported in the response's callinfo is thrown, so it becomes a Failure.
        var response = await api.Ruleset_ResyncPivotTable_PUTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Ruleset/ResyncPivotTable");
        // The response payload is never read; reaching this line means the fault check passed, so
        // the result is always true.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
