using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using NfApi = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// <c>GET AppStartup/RequestAccess</c> (<c>DbTarget.ActivityExchange</c>): files a new access request from an activation code and a short
/// message — the route's query parameters are <c>user_id</c>, <c>proj_id</c>, <c>teamTelbevex_id</c>, <c>ActivationCode</c> and <c>short_msg</c>.
/// The route needs a live session, so the tool resolves the single Activity Exchange pipeline ITSELF from
/// <see cref="ToolContext"/> (nothing handed in through the input).
///
/// Classified as <see cref="ToolKind.Write"/>.
/// </summary>
/// <remarks>The tool is stateless — its identity lives entirely in <see cref="ToolId"/> and every run-specific fact arrives
/// through the <see cref="ToolContext"/>. There is no static Instance handle.</remarks>
public sealed class RequestAccessTool : IAETool<RequestAccessInput, RequestAccessResult>
{
    public string ToolId => "telbevex.access.request";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Marked idempotent even though the route files a request, so the flag must stay in step with
    /// how the route treats a repeated activation code.
    /// </summary>
    public bool IsIdempotent => true;

    // Catalog metadata; the session is resolved from the context inside ExecuteAsync.
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    /// <summary>
    /// The app-state-dependent tag mirrors Kind; keep the two in step when reclassifying.
    /// </summary>
    public string[] Tags => new[] { "telbevex", "access", "app-state-dependent" };

    public string BusyLabel(RequestAccessInput input) => "Requesting access...";

    public async Task<AEToolResult<RequestAccessResult>> ExecuteAsync(
        RequestAccessInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline owns the API client and the acting identity; account-scoped to the session's proj_id / teamTelbevex_id like every post-login route.
        var pipe = ctx.Services.Get<PipelineActivityExchange>();

        // The route's Tuple<TrafficRouterCallInfo, …> result is destructured — the infra call info (Item1) is checked for faults,
        // the application payload (Item2) supplies the Status/Reason pair; missing values fall back to 0.
        var response = await (await pipe.ApiAsync()).AppStartup_RequestAccess_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.ActivationCode, input.ShortMessage, NfApi.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // Faults are raised before Item2 is touched, so a failed call never surfaces as a Status
        // of 0.
        ApiShim.ThrowIfFaulted(response?.Item1, "AppStartup/RequestAccess");
        // A missing payload yields Status 0 and Reason 0, so callers cannot tell it apart from a
        // route that answered with zeros.
        return AEToolResult<RequestAccessResult>.Ok(
            new RequestAccessResult(response?.Item2?.Status ?? 0, response?.Item2?.Reason ?? 0),
            new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
