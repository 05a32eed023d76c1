/*
 * Writes a string to a data attribute, addressed by its own data id rather than an object id.
 * ExecuteAsync resolves the exchange pipeline, awaits its API client, and sends the current user's
 * id, the data id and the value. It hands the fault part of the reply to the shim check and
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

/// <summary>
/// IdData is the data attribute's id, not an object id.
/// </summary>
public sealed record AdminUpdateDataInput(int IdData, string Value);

/// <summary>Update a data attribute. Route /Admin/ObjUpdateData.</summary>
public sealed class AdminUpdateDataTool : IAETool<AdminUpdateDataInput, bool>
{
    public string ToolId => "telbevex.admin.update-data";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "data", "update" };
    public string BusyLabel(AdminUpdateDataInput a) => "Saving...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AdminUpdateDataInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var r = await (await pipe.ApiAsync()).Admin_ObjUpdateData_PUTAsync(
            pipe.currentUser?.id ?? 0, input.IdData, input.Value, DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(r?.Item1, "Telbevex/Admin/ObjUpdateData");
        return AEToolResult<bool>.Ok(true, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
