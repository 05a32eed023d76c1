using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Templates;

/// <summary>
/// Lists the sign-off teams and their validity status for a signoff ruleset.
///
/// Each row's <c>team_ai</c> is a first-class
/// <c>Rel_Team_ActivityInstance</c> built from the returned row, so consumers
/// don't have to cast or unpack tuple shapes.
/// </summary>
public sealed record CheckSignoffTeamsValidityInput(int RulesetId);

/// <summary>
/// Read-only and idempotent, so the runner may repeat it without changing server state. Each
/// returned row carries its team link as a built object rather than raw columns.
/// </summary>
public sealed class CheckSignoffTeamsValidityTool : IAETool<CheckSignoffTeamsValidityInput, List<spTeamsValidity_Row>>
{
    public string ToolId => "ae.templates.check-signoff-teams-validity";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(CheckSignoffTeamsValidityInput _) => "Checking sign-off teams validity...";

    public async Task<AEToolResult<List<spTeamsValidity_Row>>> ExecuteAsync(
        CheckSignoffTeamsValidityInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        var resp = await api.Ruleset_SignoffTeamsValidity_GETAsync(
            input.RulesetId,
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // Check the fault before reading rows; a faulted response must not be mistaken for an
        // empty team list.
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Ruleset/SignoffTeamsValidity");

        var result = new List<spTeamsValidity_Row>();
        // A missing payload or row set yields an empty list with Ok, never null, so callers can
        // iterate without checks.
        if (resp?.Item2?.Rows is null) return AEToolResult<List<spTeamsValidity_Row>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var r in resp.Item2.Rows)
        {
            // The role and status are cast straight from the row's numbers to the enums with no
            // range check, so an unknown server value passes through as an undefined enum value.
            var teamAi = new Rel_Team_ActivityInstance
            {
                id = r.TeamAi_RelId,
                idP = r.TeamAi_TeamId,
                idC = r.TeamAi_ActivityId,
                rtB = (Rel_ActivityRuleset_Teams.enRequiredActions)r.TeamAi_TeamRole,
                rtC = (Rel_Team_ActivityInstance.enStatus)r.TeamAi_TeamStatus,
                Seq = r.TeamAi_Seq
            };
            result.Add(new spTeamsValidity_Row
            {
                Activity_id = r.ActivityId,
                Activity_D = r.ActivityD,
                CurrState = r.CurrentState,
                ExecPassed = r.ExecPassed,
                team_ai = teamAi
            });
        }
        return AEToolResult<List<spTeamsValidity_Row>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
