using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Records a device/version/error triplet against the active user + project
/// on the pipeline.
/// </summary>
/// <remarks>
/// <para>
/// <b>Background-safe.</b> Logging shouldn't be visibly bound to a user
/// interaction — running it in the background means a slow API call here
/// won't block the operator.
/// </para>
/// <para>
/// <b>Bool return.</b> No payload is surfaced — the server's
/// acknowledgment matters only as proof the call succeeded.
/// </para>
/// </remarks>
public sealed class LogAccessTool : IAETool<LogAccessInput, bool>
{
    public string ToolId => "telbevex.startup.log-access";

    /// <summary>
    /// BackgroundSafe placement — logging is non-blocking.
    /// </summary>
    public ToolKind Kind => ToolKind.Write;

    /// <summary>
    /// Each call writes a new access record, so a retry would log the same access twice.
    /// </summary>
    public bool IsIdempotent => false;

    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];

    public string[] Tags => ["telbevex", "startup", "background-safe"];

    public string BusyLabel(LogAccessInput input) => "Logging access...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        LogAccessInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();

        // ErrorMessage is sent as given; a clean access passes an empty string rather than null.
        var rsp = await api.AppStartup_LogAccess_PUTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.DeviceDetails,
            input.VersionInfo,
            input.ErrorMessage);

        // Throws on a faulted status, so a true result means the server acknowledged the write;
        // false is never returned.
        Shims.ApiShim.ThrowIfFaulted(rsp?.Item1, "AppStartup/LogAccess");

        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
