/*
 * Reads the current user's push notification status from the activity exchange API and returns it
 * as a PushStatusResult. ExecuteAsync resolves the PipelineActivityExchange service from the tool
 * context, awaits its API client, calls the status endpoint with the user id, and passes the
 * response's first item to ApiShim.ThrowIfFaulted before reading the second.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Push;

/// <summary>
/// Get push notification configuration status.
/// Example: "Are push notifications configured?" → telbevex.push.status
/// </summary>
public sealed record GetPushStatusInput();

public sealed record PushStatusResult(bool IsEnabled, bool IsConfigured, string? ConfigurationMessage);

public sealed class GetPushStatusTool : IAETool<GetPushStatusInput, PushStatusResult>
{
    public string ToolId => "telbevex.push.status";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// ExecuteAsync pulls PipelineActivityExchange out of ctx.Services, so this list names that
    /// dependency.
    /// </summary>
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "push" };

    public string BusyLabel(GetPushStatusInput a) => "Checking notification status...";

    public async Task<AEToolResult<PushStatusResult>> ExecuteAsync(GetPushStatusInput input, ToolContext ctx, CancellationToken ct)
    {
        var aex = ctx.Services.Get<PipelineActivityExchange>();
        var api = await aex.ApiAsync();
        var resp = await api.Push_Status_GETAsync(aex.currentUser.id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Push/Status");
        var result = resp?.Item2;
        // When the response or its body is null, both flags fall back to false and the message
        // stays null, so an empty reply reads as disabled and unconfigured.
        return AEToolResult<PushStatusResult>.Ok(
            new PushStatusResult(
                IsEnabled:            result?.IsEnabled ?? false,
                IsConfigured:         result?.IsConfigured ?? false,
                ConfigurationMessage: result?.ConfigurationMessage),
            new TrafficRouterCallInfo(ToolId));
    }
}
