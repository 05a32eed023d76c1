/*
 * Reads a project's CAP bytes through the ActivityExchange admin API for the signed-in user.
 * ExecuteAsync resolves the pipeline from ctx.Services, awaits its API client and calls GetCap. It
 * checks the status half of the reply with ApiShim.ThrowIfFaulted, then wraps the byte half in an
 * Ok result.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Typed input for <c>Telbevex/Admin/GetCap</c>.</summary>
public sealed record AdminGetCapInput(int ProjId);

/// <summary>
/// Typed <see cref="IAETool{TInput,TOutput}"/> for <c>Telbevex/Admin/GetCap</c>.
/// Returns the project's CAP blob as a byte array.
/// </summary>
public sealed class AdminGetCapTool : IAETool<AdminGetCapInput, byte[]?>
{
    public string ToolId => "telbevex.admin.get-cap";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "cap", "read" };
    public string BusyLabel(AdminGetCapInput a) => "Loading CAP...";

    public async Task<AEToolResult<byte[]?>> ExecuteAsync(AdminGetCapInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // Unlike the other admin tools here, the user id is passed as nullable with no fallback to
        // 0, and no DbTarget argument is given.
        var response = await api.Admin_GetCap_GETAsync(pipeline.currentUser?.id, input.ProjId);
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/GetCap");
        // The payload can be null, either when the response itself is null or when it carries no
        // bytes.
        return AEToolResult<byte[]?>.Ok(response?.Item2, new TrafficRouterCallInfo(ToolId));
    }
}
