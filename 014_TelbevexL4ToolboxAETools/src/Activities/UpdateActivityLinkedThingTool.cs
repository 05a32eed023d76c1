using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;


using Gen=global::Telbevex.Api.ActivityExchange.Client.Generated;
using Sess=global::Telbevex.Api.ActivityExchange.Session;

/// <summary>
/// Activity.LinkedThing_Update_POST — update an activity's linked DB-object RawValue
/// (AiC/AiD) and GetAttLinks_GetAtts_S's resolved display attribute (XoId/XoD/XoCustom), then
/// recompute ActDescFromDbObj → returns the rows affected (0 = unchanged/no DB object resolved).
/// </summary>
/// <param name="AiId">Activity id (required).</param>
/// <param name="RulesetVerb">Ruleset verb of the linked-thing config.</param>
/// <param name="AiC">Linked-thing C (DB-object id or 0).</param>
/// <param name="AiD">Linked-thing D (DB-object name or empty).</param>
/// <param name="XoId">Selected attribute's XO_ID (0 when none selected).</param>
/// <param name="XoD">Selected attribute's display value (or empty if none).</param>
/// <param name="XoCustom">Selected attribute's custom value (or empty).</param>
/// <param name="TeamAeId">ACTIVECOLLABTEAMID from the current ruleset-verb context (0 if none).</param>
/// <param name="IsNewActivity">True when the activity identifier is still empty (new-activity flow).</param>
public sealed record UpdateActivityLinkedThingInput(
    int AiId,
    string RulesetVerb,
    int AiC,
    string AiD,
    int XoId,
    string XoD,
    string XoCustom,
    int TeamAeId,
    bool IsNewActivity);

/// <summary>
/// Write tool that posts one linked-thing update and yields the row count; a zero count is a
/// successful result, not a failure.
/// </summary>
public sealed class UpdateActivityLinkedThingTool : IAETool<UpdateActivityLinkedThingInput, int>
{
    public string ToolId => "ae.activities.update-linked-thing";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Each call re-runs the update and the description recompute, so a retried call must not be
    /// treated as a no-op.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(Sess.AeApiPipeline)];

    public string? BusyLabel(UpdateActivityLinkedThingInput a) => "Updating linked object...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        UpdateActivityLinkedThingInput input, ToolContext ctx, CancellationToken ct)
    {
        // Project, team and user ids come from the pipeline's current session, not from the input,
        // so the caller cannot target another project.
        var pipeline = ctx.Services.Get<Sess.AeApiPipeline>();
        var api = await pipeline.Pipe.ApiAsync();

        // Tuple: (TrafficRouterCallInfo callInfo, ActivityUpdateLinkedThingOutput? result).
        // Throw if the call itself faulted; otherwise unwrap RowsAffected (0 if no DB object resolved).
        var call = await api.Activity_LinkedThingUpdate_POSTAsync(
            Activity_Id: input.AiId,
            untrusted_user_id:      pipeline.Pipe.currentUser.id,
            proj_id:      (int?)pipeline.Pipe.proj_id,
            teamTelbevex_id:   (int?)pipeline.Pipe.teamTelbevex_id,
            RulesetVerb: input.RulesetVerb,
            AiC:         input.AiC,
            AiD:         input.AiD ?? string.Empty,
            XoId:        input.XoId,
            XoD:         input.XoD ?? string.Empty,
            XoCustom:    input.XoCustom ?? string.Empty,
            TeamAeId:    input.TeamAeId,
            IsNewActivity: input.IsNewActivity);

        // Only a faulted call throws; a null tuple or a null result passes through and is reported
        // as zero rows below.
        ApiShim.ThrowIfFaulted(call?.Item1, $"AE/Activity/LinkedThing (update)");
        // Absent output and an unresolved DB object both collapse to 0, so callers cannot tell
        // them apart.
        int? rows = call?.Item2?.RowsAffected;
        return AEToolResult<int>.Ok(rows ?? 0,
            new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
