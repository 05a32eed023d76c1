/*
 * Records a decision on an access request through the activity-exchange API and returns the reply
 * as a tool result. ExecuteAsync takes the pipeline from the context services and gets its API
 * client. It then posts the relationship id, new status and new role along with the pipeline's
 * current user, project and team ids.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>Approves or denies an access request.</summary>
public sealed class RespondToAccessRequestTool : IAETool<RespondToAccessRequestInput, RespondToAccessRequestResult>
{
    public string ToolId => "telbevex.access.respond";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;

    /// <summary>
    /// ExecuteAsync fetches this same pipeline type from ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "access"];

    public string BusyLabel(RespondToAccessRequestInput a) => "Responding to access request...";

    public async Task<AEToolResult<RespondToAccessRequestResult>> ExecuteAsync(
        RespondToAccessRequestInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        var r = await api.AccessRequest_Respond_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.RelId, input.NewStatus, input.NewRole);
        // The fault part of the reply is checked before its payload is read.
        ApiShim.ThrowIfFaulted(r?.Item1, "AccessRequest/Respond");
        // If the reply or its payload is null, the result reports Success false with default
        // status and role.
        var o = r?.Item2;
        return AEToolResult<RespondToAccessRequestResult>.Ok(
            new RespondToAccessRequestResult(o?.Success ?? false, o?.NewStatus ?? default, o?.NewRole ?? default),
            new TrafficRouterCallInfo(ToolId));
    }
}
