/*
 * Loads the relationship between a user and a parent entity within the current user's project and
 * team, and turns the returned row into a Rel_Parent_User. Session ids come from
 * PipelineActivityExchange, and parent and user ids come from the input.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

public sealed class GetUserRelWithParentTool : IAETool<GetUserRelWithParentInput, Rel_Parent_User>
{
    public string ToolId => "telbevex.rel.user-rel-with-parent";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "rel", "composite" };
    public string BusyLabel(GetUserRelWithParentInput a) => "Loading...";

    public async Task<AEToolResult<Rel_Parent_User>> ExecuteAsync(GetUserRelWithParentInput input, ToolContext ctx, CancellationToken ct)
    {
        var aex = ctx.Services.Get<PipelineActivityExchange>();
        var api = await aex.ApiAsync();
        var resp = await api.Rel_UserRelWithParent_GETAsync(
            aex.currentUser.id,
            aex.proj_id,
            aex.teamTelbevex_id,
            (int)input.ParentA,
            input.ParentId,
            input.UserTelbevexId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Rel/UserRelWithParent");
        var row = resp?.Item2?.Rel;
        // A null response, body or Rel all end here as Ok with a null value rather than an error,
        // so callers must check the value before use.
        if (row is null)
        {
            return AEToolResult<Rel_Parent_User>.Ok(null, new TrafficRouterCallInfo(ToolId));
        }
        // RelFromType builds the object from the row's RtA type code; the explicit cast throws
        // InvalidCastException if that code maps to a class other than Rel_Parent_User.
        var dst = (Rel_Parent_User)Rel.RelFromType((RelTypes)row.RtA);
        dst.id = row.Id;
        dst.idP = row.ParentId;
        dst.idC = row.ChildId;
        // RtB and RtC are numeric codes cast straight into the nested enums; C# does not check
        // enum casts, so unknown codes pass through as undefined values.
        dst.rtB = (Rel_Parent_User.enStatus)row.RtB;
        dst.rtC = (Rel_Parent_User.enRole)row.RtC;
        dst.Seq = row.Seq;
        return AEToolResult<Rel_Parent_User>.Ok(dst, new TrafficRouterCallInfo(ToolId));
    }
}
