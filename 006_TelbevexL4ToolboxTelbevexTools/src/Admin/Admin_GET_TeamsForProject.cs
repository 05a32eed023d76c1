/*
 * Lists the teams tied to one project of one client, with each team's client and project
 * relations. ExecuteAsync resolves the pipeline and API client and calls the project-teams
 * endpoint with the user, client and project ids. It checks the reply's first item, then rebuilds
 * each returned triple from converted parts.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.L4.Toolbox.Telbevex.Tools.Admin;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Tool for listing teams assigned to a project under a client.
/// </summary>
/// <remarks>
/// <para>
/// <b>IAETool category:</b> Query (read-only).
/// </para>
/// <para><b>Pipeline requirements:</b> <see cref="PipelineActivityExchange"/>.</para>
/// </remarks>
public sealed record AdminTeamsForProjectInput(int ClientId, int ProjId);

public sealed class AdminTeamsForProjectTool : IAETool<AdminTeamsForProjectInput, List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>
{
    public string ToolId => "telbevex.admin.teams-for-project";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "admin", "teams", "read" };

    public string BusyLabel(AdminTeamsForProjectInput _) => "Loading teams...";

    public async Task<AEToolResult<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>> ExecuteAsync(
        AdminTeamsForProjectInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        _ = ct;
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        // Both ids are passed straight from the input with no range check here. A missing current
        // user sends id 0.
        var dto = await api.Admin_ProjTeams_GETAsync(
            untrusted_user_id: pipeline.currentUser?.id ?? 0,
            ClientId: input.ClientId,
            ProjId: input.ProjId);

        ApiShim.ThrowIfFaulted(dto?.Item1, "Telbevex/Admin/ProjTeams");
        var list = new List<Tuple3_TeamRel_Client_TeamRel_Project_Team>();
        // When the reply holds no collection, the result is an empty list, not null.
        if (dto?.Item2 is not null)
        {
            foreach (var tuple in dto.Item2)
            {
                // Each triple is converted element by element: Item1 through AdminConvert.Team,
                // Item2 through RelClientTeam, and Item3 through RelProjectTeam, in that
                // constructor order. Two triples in the reply give a two-entry list.
                list.Add(new Tuple3_TeamRel_Client_TeamRel_Project_Team(
                    AdminConvert.Team(tuple.Item1),
                    AdminConvert.RelClientTeam(tuple.Item2),
                    AdminConvert.RelProjectTeam(tuple.Item3)));
            }
        }

        return AEToolResult<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
