/*
 * Reads the last-modified ticks of one activity instance through the pipeline's API client,
 * sending the instance id with the current user, project and team ids against the V6 target.
 * ThrowIfFaulted receives the reply status before the tick value is read.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

public sealed record GetActivityLastModifiedTicksInput(int ActivityInstanceId);

/// <summary>
/// Returns the last-modified ticks of an activity instance, or null when the
/// server returns no result.
/// </summary>
public sealed class GetActivityLastModifiedTicksTool
    : IAETool<GetActivityLastModifiedTicksInput, long?>
{
    public string ToolId => "ae.activities.get-last-modified-ticks";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(GetActivityLastModifiedTicksInput _) => "Loading last-modified ticks...";

    public async Task<AEToolResult<long?>> ExecuteAsync(
        GetActivityLastModifiedTicksInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;

        var tt = await (await pipe.ApiAsync()).Activity_LastModifiedTicks_GETAsync(input.ActivityInstanceId,
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(tt?.Item1, "AE/Activity/LastModifiedTicks");
        // A missing reply or missing body yields null, which callers can tell apart from a real
        // tick value such as 0.
        return AEToolResult<long?>.Ok(tt?.Item2?.Ticks,
            new TrafficRouterCallInfo(ToolId));
    }
}
