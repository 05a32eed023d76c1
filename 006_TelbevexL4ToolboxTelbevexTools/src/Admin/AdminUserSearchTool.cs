/*
 * Runs an administrative user search through the ActivityExchange admin API and returns the
 * matches as Tier1 objects. ExecuteAsync takes the pipeline from ctx.Services and awaits its API
 * client. It then sends IdP, RtA and Query along with the current user's id, passes the status
 * part of the response to ApiShim.ThrowIfFaulted, and converts each returned row with
 * AdminConvert.Tier1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Administrative search of Tier1 user objects (Telbevex Admin API).
/// </summary>
public sealed class AdminUserSearchTool : IAETool<AdminUserSearchInput, List<Base.CompositeObjects.Tier1>>
{
  public string ToolId => "telbevex.admin.user-search";
  public ToolKind Kind => ToolKind.Read;
  public bool IsIdempotent => true;
  public Type[] RequiresPipelines =>
    new[] { typeof(PipelineActivityExchange) };
  public string[] Tags => new[] { "telbevex", "admin", "user", "read" };

  public string BusyLabel(AdminUserSearchInput a) => "Searching users...";

  public async Task<AEToolResult<List<Base.CompositeObjects.Tier1>>> ExecuteAsync(
    AdminUserSearchInput input, ToolContext ctx, CancellationToken ct)
  {
    var pipe = ctx.Services.Get<PipelineActivityExchange>();

    var api = await pipe.ApiAsync();

    // When the pipeline has no current user, 0 is sent as the acting user id.
    var resp = await api.Admin_UserSearch_GETAsync(
      untrusted_user_id: pipe.currentUser?.id ?? 0,
      idP: input.IdP,
      rtA: input.RtA,
      query: input.Query,
      target: global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

    ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/UserSearch");

    var list = new List<Base.CompositeObjects.Tier1>();
    // A null row collection produces an empty list rather than null, so callers can enumerate the
    // result without a null check.
    if (resp?.Item2 != null)
      foreach (var x in resp.Item2)
        list.Add(AdminConvert.Tier1(x));

    return AEToolResult<List<Base.CompositeObjects.Tier1>>.Ok(
      list, new Base.TrafficRouterCallInfo(ToolId));
  }
}
