/*
 * Fetches per-project billing caps for the signed-in user and returns them as a list. The tool
 * gets the activity-exchange pipeline from the context services and obtains its API client. It
 * calls the billing-caps endpoint with the user id and the input's date strings, checks the first
 * part of the returned pair, then converts each returned entry with AdminConvert.Cap. The result
 * carries call info holding the tool's id.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Input for <see cref="AdminBillingCapsTool"/>. Both dates are passed through
/// verbatim.
/// </summary>
public sealed record AdminBillingCapsInput(
    string? StartDate,
    string? EndDate);

/// <summary>
/// Calls <c>Admin/BillingCaps</c> to fetch per-project billing caps over a
/// date range for the current user.
/// </summary>
public sealed class AdminBillingCapsTool :
    IAETool<AdminBillingCapsInput, List<ClientAssetProject>>
{
    /// <inheritdoc />
    public string ToolId => "telbevex.admin.billing-caps";
    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Read;
    /// <inheritdoc />
    public bool IsIdempotent => true;
    /// <inheritdoc />
    public System.Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    /// <inheritdoc />
    public string[] Tags => new[] { "telbevex", "admin", "billing", "read" };

    /// <inheritdoc />
    public string BusyLabel(AdminBillingCapsInput _) => "Loading billing...";

    /// <inheritdoc />
    public async Task<AEToolResult<List<ClientAssetProject>>> ExecuteAsync(
        AdminBillingCapsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();

        // With no current user, id 0 is sent rather than failing locally; both dates go through
        // unparsed and may be null.
        var call = await api.Admin_BillingCaps_GETAsync(
            pipeline.currentUser?.id ?? 0,
            input.StartDate,
            input.EndDate,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // Item1 is checked before Item2 is read.
        ApiShim.ThrowIfFaulted(call?.Item1, "Telbevex/Admin/BillingCaps");

        var list = new List<ClientAssetProject>();
        // A null response or null entry list gives an empty list, and converted entries keep the
        // server's order.
        if (call?.Item2 is not null)
            foreach (var p in call.Item2)
                list.Add(AdminConvert.Cap(p));

        return AEToolResult<List<ClientAssetProject>>.Ok(
            list, new TrafficRouterCallInfo(ToolId));
    }
}
