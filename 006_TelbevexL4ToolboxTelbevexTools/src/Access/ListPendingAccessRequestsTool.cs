using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Notifications;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using NfApi = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Access;

/// <summary>
/// <c>GET AccessRequest/Pending</c> (<c>DbTarget.ActivityExchange</c>): the access requests awaiting the current user's team.
/// <para>The route needs a live session: the tool resolves the single Activity Exchange pipeline ITSELF from <see cref="ToolContext"/>
/// (nothing handed in through the input).</para>
/// <para>A <see cref="ToolKind.Read"/> tool, idempotent; the rows are lifted by
/// <see cref="AccessRequestProjections.ToLegacyPendingAccessRequests"/>.</para>
/// </summary>
/// <remarks>The tool is stateless — its identity lives entirely in <see cref="ToolId"/> and every run-specific fact arrives
/// through the <see cref="ToolContext"/>. There is no static Instance handle.</remarks>
public sealed class ListPendingAccessRequestsTool : IAETool<ListPendingAccessRequestsInput, IReadOnlyList<PendingAccessRequest>>
{
    /// <summary>
    /// This identifier is the tool's whole identity in the catalog; renaming it changes how callers
    /// and results refer to the tool.
    /// </summary>
    public string ToolId => "telbevex.access.list-pending";
    public ToolKind Kind => ToolKind.Read;
    /// <summary>
    /// Idempotent because the route only reads pending rows for the session's user, project and
    /// team.
    /// </summary>
    public bool IsIdempotent => true;

    // Catalog metadata; the session is resolved from the context inside ExecuteAsync.
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "access" };

    public string BusyLabel(ListPendingAccessRequestsInput input) => "Loading access requests...";

    public async Task<AEToolResult<IReadOnlyList<PendingAccessRequest>>> ExecuteAsync(
        ListPendingAccessRequestsInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline owns the API client and the acting identity; the route is scoped to the session's user, project and team.
        var pipe = ctx.Services.Get<PipelineActivityExchange>();

        // The route's Tuple<TrafficRouterCallInfo, …> result is destructured — the infra call info (Item1) is checked for faults,
        // the application payload (Item2) is what the projection lifts.
        var response = await (await pipe.ApiAsync()).AccessRequest_Pending_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            NfApi.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // A faulted call throws here, before the payload is read, so a transport or routing
        // failure never turns into an empty list.
        ApiShim.ThrowIfFaulted(response?.Item1, "AccessRequest/Pending");
        // A null response, payload or Requests collection all reach the projection as null rather
        // than throwing.
        var rows = response?.Item2?.Requests;
        // The call info returned is a fresh one tagged with ToolId, not the route's Item1, so
        // callers see the tool rather than the raw route.
        return AEToolResult<IReadOnlyList<PendingAccessRequest>>.Ok(AccessRequestProjections.ToLegacyPendingAccessRequests(rows), new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
