/*
 * Logs the client's access and fetches the team's options in one AE call, then projects the
 * returned options into the legacy TeamOptions type. The user, project and team scope and the API
 * client come from the AE API pipeline in the tool context. Because the tool is marked Write and
 * not idempotent, repeating it repeats the call.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Teams;

public sealed record LogAccessAndOptionsInput(string DeviceDetails, string VersionInfo);

/// <summary>
/// C# → AE proxy: Team_LogAccessAndOptions_GETAsync. Not idempotent: the call logs
/// access as a side effect while returning the team options.
/// </summary>
public sealed class LogAccessAndOptionsTool
    : IAETool<LogAccessAndOptionsInput, TeamOptions?>
{
    public string ToolId => "ae.teams.log-access-and-options";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite", "startup", "team" };
    public string BusyLabel(LogAccessAndOptionsInput _) => "Loading team options...";

    public async Task<AEToolResult<TeamOptions?>> ExecuteAsync(
        LogAccessAndOptionsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // Null device or version details become empty strings, so the request always sends both
        // values.
        var response = await api
            .Team_LogAccessAndOptions_GETAsync(
                pipe.currentUser.id,
                pipe.proj_id,
                pipe.teamTelbevex_id,
                input.DeviceDetails ?? string.Empty,
                input.VersionInfo ?? string.Empty,
                target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // This check runs before Item2 is read, so options are never projected from a faulted
        // response.
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Team/LogAccessAndOptions");

        var simpleOptions = response?.Item2;
        // simpleOptions is null when the response or its Item2 is null, and it is still passed to
        // ToLegacyTeamOptions. The nullable result type allows a null to come back.
        var legacy = TeamProjections.ToLegacyTeamOptions(simpleOptions);
        return AEToolResult<TeamOptions?>.Ok(legacy, new TrafficRouterCallInfo(ToolId));
    }
}
