/*
 * Sets one system string attribute, picked by object and attribute ids, through the admin route.
 * The input record carries the ids and the value. ExecuteAsync packs them with the current user's
 * id into a struct, sends it as a PUT, passes the fault part of the reply to the shim check, and
 * returns true tagged with this tool's id.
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

/// <summary>Set a system string attribute. Route /Admin/SetSystemAttString.</summary>
public sealed record AdminSetSystemAttStringInput(int ObjId, int AttId, string Value);

public sealed class AdminSetSystemAttStringTool : IAETool<AdminSetSystemAttStringInput, bool>
{
    public string ToolId => "telbevex.admin.set-system-att-string";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Declared idempotent, unlike the create tool, which sends a new create request on each run.
    /// </summary>
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "att", "set" };
    public string BusyLabel(AdminSetSystemAttStringInput a) => "Setting attribute...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AdminSetSystemAttStringInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var r = await (await pipe.ApiAsync()).Admin_SetSystemAttString_PUTAsync(
            new Telbevex_Api_ActivityExchange_Infrastructure_Structs_SystemAttString
            { id_user = pipe.currentUser?.id ?? 0, id_obj = input.ObjId, id_att = input.AttId, value = input.Value },
            DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(r?.Item1, "Telbevex/Admin/SetSystemAttString");
        // Returns a constant true once the check above has passed.
        return AEToolResult<bool>.Ok(true, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
