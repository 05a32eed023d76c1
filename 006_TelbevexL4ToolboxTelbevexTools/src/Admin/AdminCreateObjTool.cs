/*
 * Sends an admin create request with the current user's id and input fields A to E, checks the
 * fault part of the reply, and returns the integer from the reply's second item tagged with this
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

public sealed class AdminCreateObjTool : IAETool<AdminCreateObjInput, int>
{
    public string ToolId => "telbevex.admin.create-obj";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Declared non-idempotent: each run sends a new create request.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "obj", "create" };
    public string BusyLabel(AdminCreateObjInput a) => "Creating...";

    public async Task<AEToolResult<int>> ExecuteAsync(AdminCreateObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        // A missing current user sends 0 as the user id.
        var r = await (await pipe.ApiAsync()).Admin_ObjCreate_PUTAsync(
            pipe.currentUser?.id ?? 0, input.A, input.B, input.C, input.D, input.E, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(r?.Item1, "Telbevex/Admin/ObjCreate");
        // Reached only when the fault check did not throw; a null reply gives 0.
        return AEToolResult<int>.Ok(r?.Item2 ?? 0, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
