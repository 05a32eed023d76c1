/*
 * Writes a string to attribute D of an object through the admin route, with a busy label of
 * "Renaming...". ExecuteAsync resolves the exchange pipeline, awaits its API client, and sends the
 * current user's id, the object id and the string. It hands the fault part of the reply to the
 * shim check and returns true with this tool's id.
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
/// Unlike the B and C inputs, Value here is a string.
/// </summary>
public sealed record AdminUpdateDInput(int Id, string Value);

/// <summary>Update attribute D (string) of an object. Route /Admin/ObjUpdateD.</summary>
public sealed class AdminUpdateDTool : IAETool<AdminUpdateDInput, bool>
{
    public string ToolId => "telbevex.admin.update-d";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "obj", "update" };
    /// <summary>
    /// The label ignores its argument.
    /// </summary>
    public string BusyLabel(AdminUpdateDInput a) => "Renaming...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AdminUpdateDInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        // With no current user, the id sent is 0.
        var r = await (await pipe.ApiAsync()).Admin_ObjUpdateD_PUTAsync(
            pipe.currentUser?.id ?? 0, input.Id, input.Value, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(r?.Item1, "Telbevex/Admin/ObjUpdateD");
        return AEToolResult<bool>.Ok(true, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
