using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Assembles the project context (client + team + project + their admins)
/// for the launch screen.
/// </summary>
/// <remarks>
/// <para>
/// <b>Pipeline-state dependent.</b> The endpoint is parameterised by the
/// pipeline's <c>proj_id</c> / <c>teamTelbevex_id</c> + active user id, not by
/// explicit input args.
/// </para>
/// <para>
/// <b>Typed return.</b> The handler returns a <see cref="CaptuResult"/>
/// composite carrying the context objects plus two <see cref="DbConnRef"/>
/// values. An empty result is returned when the server sends no payload.
/// </para>
/// </remarks>
public sealed class LoadCaptuTool : IAETool<CaptuInput, CaptuResult>
{
    public string ToolId => "telbevex.startup.captu";

    /// <summary>
    /// Captu is a UserInitiated load.
    /// </summary>
    public ToolKind Kind => ToolKind.Read;

    /// <summary>Idempotent: re-loading the captu context just re-reads server state.</summary>
    public bool IsIdempotent => true;

    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];

    public string[] Tags => ["telbevex", "startup", "app-state-dependent"];

    public string BusyLabel(CaptuInput input) => "Loading project context...";

    public async Task<AEToolResult<CaptuResult>> ExecuteAsync(
        CaptuInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();

        // Keyed only by the pipeline's user, project and team ids; the input record carries
        // nothing.
        var rsp = await api.AppStartup_Captu_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id);
        // Throws on a faulted status, so the empty fallback below covers only a missing payload,
        // never a server error.
        ApiShim.ThrowIfFaulted(rsp?.Item1, "AppStartup/Captu");

        // Project the wire envelope to the legacy CaptuResult — Toolbox callers
        // continue reading concrete Client / Team / Project properties.
        var result = CaptuProjections.ToCaptuResult(rsp?.Item2)
                     ?? new CaptuResult(null, null, null, null, null, null, null);

        return AEToolResult<CaptuResult>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
