/*
 * Lists the user-driven events on one ruleset timeline. ExecuteAsync makes one GET to the timeline
 * endpoint with the ruleset id and the pipeline's user, project and team ids, then checks the
 * status. Each event row's generic object is converted to a UserDrivenEvent, and rows that fail to
 * convert are skipped. The row-level fields are then copied onto each event, with missing numbers
 * defaulting to 0.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

public sealed record GetRulesetUserEventsInput(int RulesetId);

/// <summary>
/// Load the user-driven events on a ruleset timeline via
/// <c>Ude_RulesetTimeline_GETAsync</c>. Returns each <see cref="UserDrivenEvent"/>
/// with the per-event row fields (user id, User, UserComment, SystemComment,
/// Receipt_id, ActivityCount, Team, DateLastModifiedTicks) copied onto the Obj.
///
/// <para>Pure READ. Idempotent.</para>
/// <para>Empty list when the query returns null / empty Events.</para>
/// </summary>
public sealed class GetRulesetUserEventsTool : IAETool<GetRulesetUserEventsInput, List<UserDrivenEvent>>
{
    public string ToolId => "ae.activities.get-ruleset-user-events";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetRulesetUserEventsInput _) => "Loading events...";

    public async Task<AEToolResult<List<UserDrivenEvent>?>> ExecuteAsync(
        GetRulesetUserEventsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // The inner await obtains the client from the pipeline, and the outer one awaits the
        // timeline call itself.
        var gen = await (await pipe.ApiAsync()).Ude_RulesetTimeline_GETAsync(
            rulesetId: input.RulesetId,
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(gen?.Item1, "AE/Ude/RulesetTimeline");

        var list = new List<UserDrivenEvent>();
        if (gen?.Item2?.Events is not null)
        {
            foreach (var row in gen.Item2.Events)
            {
                // A row whose Ude does not convert to a UserDrivenEvent is left out of the list
                // rather than failing the whole read.
                var legacy = ApiShim.ToLegacyObjFromGeneric(row.Ude) as UserDrivenEvent;
                if (legacy is null) continue;
                legacy.UserTelbevex_id = row.UserTelbevexId;
                legacy.User = row.Username;
                legacy.UserComment = row.Comment;
                legacy.SystemComment = row.SystemComment;
                // A null ReceiptId or ActivityCount becomes 0, so a missing value and an actual
                // zero look the same to callers.
                legacy.Receipt_id = row.ReceiptId ?? 0;
                legacy.ActivityCount = row.ActivityCount ?? 0;
                legacy.Team = row.TeamAeName;
                // ChangeTicks is preferred when it is present. If it is null, the Ticks of
                // ChangeDateTime are used, and if both are null the value is 0.
                legacy.DateLastModifiedTicks = row.ChangeTicks ?? row.ChangeDateTime?.Ticks ?? 0;
                list.Add(legacy);
            }
        }

        // When Events is null the list stays empty but is still returned as a success.
        return AEToolResult<List<UserDrivenEvent>?>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
