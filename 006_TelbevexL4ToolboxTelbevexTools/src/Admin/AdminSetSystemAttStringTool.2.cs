/*
 * Writes a string value into a system attribute of an object through the ActivityExchange admin
 * API and returns true once the response status passes the check. ExecuteAsync resolves the
 * required pipeline from the context services and gets the API client from it. It then sends one
 * PUT carrying the object id, attribute id and value.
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

public sealed class AdminSetSystemAttStringTool : IAETool<AdminSetSystemAttStringInput, bool>
{
    public string ToolId => "telbevex.admin.set-system-att-string";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "data", "set-value" };
    public string BusyLabel(AdminSetSystemAttStringInput _) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        AdminSetSystemAttStringInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // The user id falls back to 0 without a current user. ObjId, AttId and Value are forwarded
        // unchanged.
        var raw = await api.Admin_ObjSetSystemAttString_PUTAsync(
            pipe.currentUser?.id ?? 0, input.ObjId, input.AttId, input.Value, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(raw?.Item1, "Telbevex/Admin/ObjSetSystemAttString");
        // Nothing from the response body is used; true only follows a passed status check.
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
