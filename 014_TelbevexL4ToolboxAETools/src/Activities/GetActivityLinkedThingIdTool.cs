/*
 * Asks the server for the object id linked to one activity instance, using the pipeline's current
 * user, project and team ids on the V6 target. The reply status goes to ThrowIfFaulted before the
 * id is read.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

public sealed record GetActivityLinkedThingIdInput(int ActivityInstanceId);

/// <summary>
/// Returns the id of the object linked to an activity instance, or 0 when the
/// server returns none.
/// </summary>
public sealed class GetActivityLinkedThingIdTool : IAETool<GetActivityLinkedThingIdInput, int>
{
    public string ToolId => "ae.activities.get-linked-thing-id";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(GetActivityLinkedThingIdInput _) => "Loading linked object id...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        GetActivityLinkedThingIdInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;

        var tt = await (await pipe.ApiAsync()).Activity_LinkedThingId_GETAsync(input.ActivityInstanceId,
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(tt?.Item1, "AE/Activity/LinkedThingId");
        // Returns 0 both when the reply is null and when its body is null; any other value is the
        // XObjId the server sent.
        var linkedId = tt?.Item2?.XObjId ?? 0;

        return AEToolResult<int>.Ok(linkedId,
            new TrafficRouterCallInfo(ToolId));
    }
}
