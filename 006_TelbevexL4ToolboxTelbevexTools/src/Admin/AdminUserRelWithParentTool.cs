/*
 * Reads one parent-to-user relationship through the ActivityExchange admin API and returns it as a
 * Rel_Parent_User. ExecuteAsync first maps the parent's type code to a rel type and makes no call
 * when there is no mapping. Otherwise it fetches Tier1 rows for the parent, the child user and
 * that rel type, converts each row with AdminConvert.Tier1, and demands exactly one. The pipeline
 * is taken from ctx.Services, which matches what RequiresPipelines declares.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminUserRelWithParentInput(
  int ParentA, int ParentId, int ChildUserId);

/// <summary>
/// Read the Parent_User rel of one child user under a parent of a given type
/// (Telbevex Admin API). The rel type is derived from the ObjType of the parent
/// side via <see cref="Telbevex.Base.Rel.Rel_Parent_User.GetRelTypeForParent"/>.
/// </summary>
public sealed class AdminUserRelWithParentTool : IAETool<AdminUserRelWithParentInput, Rel_Parent_User>
{
  public string ToolId => "telbevex.admin.user-rel-with-parent";
  public ToolKind Kind => ToolKind.Read;
  public bool IsIdempotent => true;
  public Type[] RequiresPipelines =>
    new[] { typeof(PipelineActivityExchange) };
  public string[] Tags => new[] { "telbevex", "admin", "user", "rel", "read" };

  public string BusyLabel(AdminUserRelWithParentInput a) => "Loading user role...";

  public async Task<AEToolResult<Rel_Parent_User>> ExecuteAsync(
    AdminUserRelWithParentInput input, ToolContext ctx, CancellationToken ct)
  {
    // rel type derived from the parent side's ObjType
    var Rt = Rel_Parent_User.GetRelTypeForParent((ObjTypes)input.ParentA);
    // A parent type with no rel type gives a successful result with a null value, and the API is
    // never called.
    if (Rt == null)
      return AEToolResult<Rel_Parent_User>.Ok(null, new Base.TrafficRouterCallInfo(ToolId));

    var pipe = ctx.Services.Get<PipelineActivityExchange>();

    var api = await pipe.ApiAsync();

    // The acting user id falls back to 0 when the pipeline has no current user, and the rel type
    // is sent as its integer value.
    var resp = await api.Admin_Tier1Rels_GETAsync(
      untrusted_user_id: pipe.currentUser?.id ?? 0,
      parentId: input.ParentId,
      userId: input.ChildUserId,
      rt: (int)Rt.Value,
      0, "", "", "", "", "",
      target: global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

    ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/Tier1Rels");

    var list = new System.Collections.Generic.List<Base.CompositeObjects.Tier1>();
    if (resp?.Item2 != null)
      foreach (var x in resp.Item2)
        list.Add(AdminConvert.Tier1(x));
    // An empty response and a response with more than one row both throw, so callers get either
    // the single rel or an exception.
    if (list.Count != 1)
      throw new Exception("Parent/User rel doesn't exist.");

    // The cast through object is checked at run time and throws InvalidCastException if rel0 is
    // not a Rel_Parent_User.
    return AEToolResult<Rel_Parent_User>.Ok(
      (Rel_Parent_User)(object)list[0].rel0, new Base.TrafficRouterCallInfo(ToolId));
  }
}
