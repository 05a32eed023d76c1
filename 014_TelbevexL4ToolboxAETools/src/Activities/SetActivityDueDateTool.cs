using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Bulk-set the due date on activities via <c>Activity_SetDueDate_POST</c>. The IDs
/// are sent in bands; the result is the total number of rows the server reports
/// as updated.
/// </summary>
public sealed class SetActivityDueDateTool : IAETool<SetActivityDueDateInput, int>
{
    public string ToolId => "ae.activities.set-due-date";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(SetActivityDueDateInput _) => "Setting due date...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        SetActivityDueDateInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty list returns zero rows without touching the pipeline or making any call.
        if (input.ActivityIds is null || input.ActivityIds.Count == 0)
            return AEToolResult<int>.Ok(0, new TrafficRouterCallInfo(ToolId));

        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        // Send the ids in bands of 500 and sum the rows each band reports.
        var bands   = Helpers.SplitList(input.ActivityIds, 500);
        var written = 0;

        foreach (List<int> band in bands)
        {
            // Empty bands are skipped so no call is made with an empty id list.
            if (band is null || band.Count == 0) continue;

            Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_ActivitySetDueDateOutput? outp =
                await api.Activity_SetDueDate_POSTAsync(
                    pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.ProjOrTeamAeId,
                    input.Yy, input.Mm, input.Dd,
                    Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, band);

            // A faulted band throws and stops the loop; bands already sent stay written, and their
            // count is not returned.
            ApiShim.ThrowIfFaulted(outp?.Item1, "AE/Activity/SetDueDate");
            // A missing payload counts as zero rows instead of failing the run.
            written += outp?.Item2?.RowsAffected ?? 0;
        }

        return AEToolResult<int>.Ok(written, new TrafficRouterCallInfo(ToolId));
    }
}
