/*
 * Reads per-attribute-value activity-state counts for a temp-table chunk from the Activity
 * Exchange API, limited to the requested visible states. ExecuteAsync resolves the AeApiPipeline
 * and posts the request under the pipeline's user, project and team. It then checks the status and
 * copies each returned row into the legacy state-count shape.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// AE: the folder-branch activity-state-count surface, the legacy
/// <c>db.spPivot_GetStateCounts</c>, returned as a materialized
/// <see cref="spPivot_GetStateCounts_Row"/> collection. <see cref="AEToolResult{T}.EventLogs"/> is
/// always empty for this tool.
/// </summary>
public sealed class GetPivotStateCountsTool : IAETool<GetPivotStateCountsInput, List<spPivot_GetStateCounts_Row>>
{
    public string ToolId => "ae.pivot.get-state-counts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetPivotStateCountsInput a) => "Loading pivot state counts...";

    public async Task<AEToolResult<List<spPivot_GetStateCounts_Row>>> ExecuteAsync(
        GetPivotStateCountsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // A null VisibleActivityStates is sent as an empty list; otherwise it is copied into a new
        // List. A null TempTableRef is sent as an empty string.
        var c = await (await pipe.ApiAsync()).Pivot_StateCounts_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
            new Telbevex_L3_Operations_AE_PivotGetStateCountsInput
            {
                TempTableRef = input.TempTableRef ?? string.Empty,
                VisibleActivityStates = input.VisibleActivityStates?.ToList() ?? new(),
            });
        ApiShim.ThrowIfFaulted(c?.Item1, "AE/Pivot/StateCounts");

        var rows = new List<spPivot_GetStateCounts_Row>();
        // No payload or no Rows gives an empty list.
        if (c?.Item2?.Rows is { } fetched)
        {
            foreach (var r in fetched)
            {
                // Each row keeps its attribute value, and a null ActivityStateCounts becomes an
                // empty list, so Activity_State is never null.
                rows.Add(new spPivot_GetStateCounts_Row
                {
                    Attrib_Value = r.AttribValue,
                    Activity_State = r.ActivityStateCounts?.ToList() ?? new(),
                });
            }
        }

        return AEToolResult<List<spPivot_GetStateCounts_Row>>.Ok(rows, new TrafficRouterCallInfo(ToolId));
    }
}
