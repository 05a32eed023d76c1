/*
 * Updates attribute B of an object to an integer through the admin route. ExecuteAsync gets the
 * exchange pipeline, awaits its API client, and sends the current user's id, the object id and the
 * value. It passes the fault part of the reply to the shim check and returns true tagged with this
 * tool's id.
 */
using System;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;
using System.Threading;
using System.Threading.Tasks;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Id names the object to update; Value is the new integer for B.
/// </summary>
public sealed record AdminUpdateBInput(int Id, int Value);

/// <summary>Update attribute B of an object. Route /Admin/ObjUpdateB.</summary>
public sealed class AdminUpdateBTool : IAETool<AdminUpdateBInput, bool>
{
    public string ToolId => "telbevex.admin.update-b";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "obj", "update" };
    public string BusyLabel(AdminUpdateBInput a) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AdminUpdateBInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var r = await (await pipe.ApiAsync()).Admin_ObjUpdateB_PUTAsync(
            pipe.currentUser?.id ?? 0, input.Id, input.Value, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(r?.Item1, "Telbevex/Admin/ObjUpdateB");
        return AEToolResult<bool>.Ok(true, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
