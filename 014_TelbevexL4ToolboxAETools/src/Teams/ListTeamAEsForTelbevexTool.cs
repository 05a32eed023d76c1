/*
 * Finds every AE team that matches a Telbevex team identity (id, B and D) within the current user,
 * project and pipeline team, and converts each returned row into a legacy Team. The AE API
 * pipeline taken from the tool context supplies both the client and those scope values, which is
 * why RequiresPipelines lists it. The response status goes to ApiShim.ThrowIfFaulted before any
 * row is read.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Teams;

/// <summary>
/// Same shape as the single-team input; a null TeamTelbevexD is sent as an empty string.
/// </summary>
public sealed record ListTeamAEsForTelbevexInput(int TeamTelbevexId, int TeamTelbevexB, string TeamTelbevexD);

/// <summary>
/// Sibling of <see cref="GetTeamAEFromTelbevexTool"/>: same call shape but with stats excluded.
///
/// C# → AE proxy: Team_MatchingTelbevex_GETAsync, with IncludeTeamStatsRequested = 0.
/// </summary>
public sealed class ListTeamAEsForTelbevexTool : IAETool<ListTeamAEsForTelbevexInput, List<Telbevex.Base.Objects.Team>>
{
    public string ToolId => "ae.teams.list-aes-for-telbevex";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(ListTeamAEsForTelbevexInput _) => "Loading teams...";

    public async Task<AEToolResult<List<Telbevex.Base.Objects.Team>>> ExecuteAsync(
        ListTeamAEsForTelbevexInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // This is the same request as the single-team lookup, except that
        // includeTeamStatsRequested is 0, so no team stats are asked for.
        var response = await api
            .Team_MatchingTelbevex_GETAsync(
                pipe.currentUser.id,
                pipe.proj_id,
                pipe.teamTelbevex_id,
                input.TeamTelbevexId,
                input.TeamTelbevexB,
                input.TeamTelbevexD ?? string.Empty,
                includeTeamStatsRequested: 0,
                target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Team/MatchingTelbevex");

        // The list starts empty and is returned as is when Teams is null or nothing converts, so
        // callers get an empty list rather than null.
        var results = new List<Telbevex.Base.Objects.Team>();
        if (response?.Item2?.Teams is not null)
        {
            foreach (var simple in response.Item2.Teams)
            {
                // The "is not" pattern also matches a null conversion result, so such rows are
                // skipped. With 3 rows where one fails to convert, the result holds 2 teams.
                if (ApiShim.ToLegacyObjFromSimple(simple.Team) is not Telbevex.Base.Objects.Team team) continue;
                ApiShim.PopulateSystemAttsFromSimple(team, simple.SystemAtts);
                // This runs after system attributes are applied, so each team ends up with the
                // Telbevex id of the row it came from.
                team.TeamTelbevexId = simple.TeamTelbevexId;
                results.Add(team);
            }
        }

        return AEToolResult<List<Telbevex.Base.Objects.Team>>.Ok(results, new TrafficRouterCallInfo(ToolId));
    }
}
