/*
 * Fetches billing report rows for one project over a date range from the ActivityExchange admin
 * API and returns them as a string list. ExecuteAsync takes the PipelineActivityExchange from
 * ctx.Services and awaits its API client. It then calls the BillingForCap endpoint for the current
 * user and passes the status half of the reply tuple to ApiShim.ThrowIfFaulted before reading the
 * rows.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>Typed input for <c>Telbevex/Admin/BillingForCap</c>.</summary>
public sealed record AdminBillingForCapInput(string StartDate, string EndDate, int ProjId);

/// <summary>
/// Typed <see cref="IAETool{TInput,TOutput}"/> for <c>Telbevex/Admin/BillingForCap</c>.
/// Returns the raw report rows, matching <c>List&lt;string&gt;</c>.
/// </summary>
public sealed class AdminBillingForCapTool : IAETool<AdminBillingForCapInput, List<string>>
{
    public string ToolId => "telbevex.admin.billing-for-cap";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "billing", "read" };
    public string BusyLabel(AdminBillingForCapInput a) => "Loading billing detail...";

    public async Task<AEToolResult<List<string>>> ExecuteAsync(AdminBillingForCapInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // With no current user, id 0 is sent instead. The two dates are forwarded as the caller's
        // strings, unparsed.
        var response = await api.Admin_BillingForCap_GETAsync(pipeline.currentUser?.id ?? 0, input.StartDate, input.EndDate, input.ProjId, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/BillingForCap");
        var rows = response?.Item2;
        // A null response or a null row set both give an empty list, so the payload is never null;
        // otherwise the rows are copied into a new list.
        return AEToolResult<List<string>>.Ok(rows != null ? new List<string>(rows) : new List<string>(), new TrafficRouterCallInfo(ToolId));
    }
}
