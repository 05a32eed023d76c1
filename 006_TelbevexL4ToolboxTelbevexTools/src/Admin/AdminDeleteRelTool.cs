/*
 * Removes one relation by its id through the ActivityExchange admin API and returns true after the
 * response status is checked. The tool is marked destructive and idempotent. It resolves the
 * required pipeline from the context services, awaits the API client, then sends the delete with
 * the current user id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Api.ActivityExchange.Session;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed class AdminDeleteRelTool : IAETool<AdminDeleteRelInput, bool>
{
    public string ToolId => "telbevex.admin.delete-rel";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "rel", "delete" };
    public string BusyLabel(AdminDeleteRelInput _) => "Removing...";
    public string? ConfirmPrompt(AdminDeleteRelInput _) => null;

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AdminDeleteRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // A missing current user makes the user id 0. Only the relation id identifies what is
        // removed.
        var raw = await api.Admin_DeleteRel_DELETEAsync(pipe.currentUser?.id ?? 0, input.RelId, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(raw?.Item1, "Telbevex/Admin/DeleteRel");
        // The returned true is built locally, not read from the response.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
