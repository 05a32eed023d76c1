/*
 * Asks the AE API to recompute the state counts of one saved scope for the current user, project
 * and team, and returns the counts it sends back as a list of integers.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session; 
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

public sealed record RefreshSavedScopeStateCountInput(int SavedScopeId);

public sealed class RefreshSavedScopeStateCountTool : IAETool<RefreshSavedScopeStateCountInput, List<int>>
{
    public string ToolId => "ae.savedscope.refresh-state-count";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
    public string BusyLabel(RefreshSavedScopeStateCountInput _) => "Refreshing scope state counts...";

    public async Task<AEToolResult<List<int>>> ExecuteAsync(
        RefreshSavedScopeStateCountInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // The current user's id travels twice, once as a call argument and once as UserTelbevexId
        // inside the request body.
        var call = await api.Pivot_RefreshSavedScopeStateCount_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            new Telbevex_L3_Operations_AE_SavedScopeRefreshStateCountInput
            {
                SavedScopeId = input.SavedScopeId,
                UserTelbevexId = pipe.currentUser.id
            });
        ApiShim.ThrowIfFaulted(call?.Item1, "AE/Pivot/SavedScopeRefreshStateCount");
        // A response without StateCount yields an empty list rather than a failure; otherwise the
        // counts are copied into a new List with ToList, keeping their order.
        return AEToolResult<List<int>>.Ok(
            call?.Item2?.StateCount is null
                ? new List<int>()
                : call.Item2.StateCount.ToList(),
            new TrafficRouterCallInfo(ToolId));
    }
}
