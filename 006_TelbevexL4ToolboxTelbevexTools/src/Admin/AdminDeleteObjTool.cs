/*
 * Deletes an object by id through the ActivityExchange admin delete endpoint and reports true once
 * the call's status passes the check. The tool is marked destructive and idempotent. ExecuteAsync
 * takes the pipeline it requires from the context services, gets the API client from it, then
 * makes the single delete call.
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

public sealed class AdminDeleteObjTool : IAETool<AdminDeleteObjInput, bool>
{
    public string ToolId => "telbevex.admin.delete-obj";
    public ToolKind Kind => ToolKind.Destructive;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "obj", "delete", "cascade" };
    public string BusyLabel(AdminDeleteObjInput _) => "Deleting...";
    public string? ConfirmPrompt(AdminDeleteObjInput _) => null;

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AdminDeleteObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // The current user id falls back to 0 when the pipeline has no current user. The two
        // further 0 arguments are passed as fixed values on every call.
        var raw = await api.Obj_AdminDelete_DELETEAsync(input.Id, pipe.currentUser?.id ?? 0, 0, 0, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(raw?.Item1, "Telbevex/Obj/Admin delete");
        // The true result carries no server data. It only means the status check above did not
        // stop execution.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
