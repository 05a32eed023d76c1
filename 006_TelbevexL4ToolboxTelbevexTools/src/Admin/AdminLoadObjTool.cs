/*
 * Loads one Obj by id from the ActivityExchange admin API and turns the client's reply into the
 * Telbevex.Base.Objects type. ExecuteAsync resolves the pipeline and awaits its API client, then
 * calls the Obj endpoint against the ActivityExchange target. It checks the status half of the
 * reply with ApiShim.ThrowIfFaulted and runs the payload through AdminConvert.Obj.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Typed input for <c>Telbevex/Admin/Obj</c>.</summary>
public sealed record AdminLoadObjInput(int Id);

/// <summary>
/// Typed <see cref="IAETool{TInput,TOutput}"/> for <c>Telbevex/Admin/Obj</c>.
/// Generic Obj lookup.
/// </summary>
public sealed class AdminLoadObjTool : IAETool<AdminLoadObjInput, Obj?>
{
    public string ToolId => "telbevex.admin.load-obj";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// A new array is built on each read, naming the pipeline that ExecuteAsync later fetches from
    /// ctx.Services.
    /// </summary>
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "obj", "read" };
    public string BusyLabel(AdminLoadObjInput a) => "Loading...";

    public async Task<AEToolResult<Obj?>> ExecuteAsync(AdminLoadObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // With no current user, id 0 is sent in place of a user id.
        var response = await api.Admin_Obj_GETAsync(pipeline.currentUser?.id ?? 0, input.Id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/Obj");
        // AdminConvert.Obj receives null when the response is null; the declared result type
        // allows a null Obj as the payload.
        return AEToolResult<Obj?>.Ok(AdminConvert.Obj(response?.Item2), new TrafficRouterCallInfo(ToolId));
    }
}
