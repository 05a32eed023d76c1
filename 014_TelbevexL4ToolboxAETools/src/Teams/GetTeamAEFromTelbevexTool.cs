using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Teams;

/// <summary>
/// Input for the single-team lookup. A null TeamTelbevexD is sent as an empty string, not rejected.
/// </summary>
public sealed record GetTeamAEFromTelbevexInput(int TeamTelbevexId, int TeamTelbevexB, string TeamTelbevexD);

/// <summary>
/// C# → AE proxy: Team_MatchingTelbevex_GETAsync. IncludeTeamStatsRequested hardcoded to 1
/// because the caller has only the Telbevex identifier; there's no AE team ID to scope stats
/// against. Returns the first matching team, or null when there is none.
/// </summary>
public sealed class GetTeamAEFromTelbevexTool : IAETool<GetTeamAEFromTelbevexInput, Telbevex.Base.Objects.Team>
{
    public string ToolId => "ae.teams.get-ae-from-telbevex";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetTeamAEFromTelbevexInput _) => "Loading team...";

    public async Task<AEToolResult<Telbevex.Base.Objects.Team>> ExecuteAsync(
        GetTeamAEFromTelbevexInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        var response = await api
            .Team_MatchingTelbevex_GETAsync(
                pipe.currentUser.id,
                pipe.proj_id,
                pipe.teamTelbevex_id,
                input.TeamTelbevexId,
                input.TeamTelbevexB,
                input.TeamTelbevexD ?? string.Empty,
                includeTeamStatsRequested: 1,
                target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // Runs before any result is read, so a faulted call throws and never returns an empty
        // success; a null response passes a null status here.
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Team/MatchingTelbevex");

        Telbevex.Base.Objects.Team? found = null;
        var rows = response?.Item2?.Teams;
        // Only the first row is used even when several teams match; the list tool returns them
        // all.
        if (rows is { Count: > 0 })
        {
            var simple = rows.First();
            // A row whose team does not convert leaves the result null, so "no match" and
            // "unconvertible first row" look the same to the caller.
            if (ApiShim.ToLegacyObjFromSimple(simple.Team) is Telbevex.Base.Objects.Team team)
            {
                ApiShim.PopulateSystemAttsFromSimple(team, simple.SystemAtts);
                // The Telbevex id is copied from the row wrapper, because the converted team does
                // not carry it.
                team.TeamTelbevexId = simple.TeamTelbevexId;
                found = team;
            }
        }

        return AEToolResult<Telbevex.Base.Objects.Team>.Ok(found, new TrafficRouterCallInfo(ToolId));
    }
}
