using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams;

/// <summary>
/// Gets the list of teams bound to a given (client, project) pair.
/// </summary>
/// <remarks>
/// <para>
/// <b>Two query modes.</b> When <see cref="TeamsForClientProjectInput.ApprovedOnly"/>
/// is <c>true</c>, the approved-teams endpoint is queried. When <c>false</c>,
/// all linked teams are returned.
/// </para>
/// <para>
/// <b>Tuple3 of rels.</b> The result is a
/// <c>List&lt;Tuple3_TeamRel_Client_TeamRel_Project_Team&gt;</c> — each tuple
/// bundles the team object, its <c>Rel_Client_Team</c> link (always present)
/// and an optional <c>Rel_Project_Team</c> link.
/// </para>
/// <para>
/// <b>Typed legacy conversion.</b> Generated rels and team objects are
/// converted to their legacy equivalents.
/// </para>
/// </remarks>
public sealed class TeamsForClientProjectTool
    : IAETool<TeamsForClientProjectInput, List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>
{
    public string ToolId => "telbevex.projects.teams-for-client-project";
    public ToolKind Kind => ToolKind.Read;
    /// <summary>
    /// Safe to repeat because both endpoints are GET reads.
    /// </summary>
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "projects", "teams", "composite"];
    public string BusyLabel(TeamsForClientProjectInput input) => "Loading teams...";

    public async Task<AEToolResult<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>> ExecuteAsync(
        TeamsForClientProjectInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();

        // Both endpoints take the same five arguments; only the approval filter differs, applied
        // server-side.
        var rsp = input.ApprovedOnly
            ? await api.Projects_TeamsForClientProject_Approved_GETAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.ClientId, input.ProjectId)
            : await api.Projects_TeamsForClientProject_All_GETAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.ClientId, input.ProjectId);
        // Checked before the payload is read, so a faulted status surfaces as an exception instead
        // of an empty team list.
        ApiShim.ThrowIfFaulted(rsp?.Item1, "Projects/TeamsForClientProject");

        var result = new List<Tuple3_TeamRel_Client_TeamRel_Project_Team>();
        // Rows is ICollection<Telbevex_L3_Operations_Telbevex_TeamForClientProjectRow> — the wire's
        // outer row type (each carrying Team + ClientTeamRel + ProjectTeamRel).
        var rows = rsp?.Item2?.Rows;
        // A null envelope or null row collection yields an empty list rather than a failure, once
        // ThrowIfFaulted has passed.
        if (rows is not null)
        {
            foreach (var row in rows)
            {
                // A failed cast yields null rather than throwing, so a row whose team converts to
                // some other type is dropped by the filter below.
                var team = ApiShim.ToLegacyObjFromGeneric(row.Team) as Team;
                var ctRel = ToLegacyRel<Rel_Client_Team>(row.ClientTeamRel);
                // The project link is optional, so a missing wire rel stays null and the tuple is
                // still built; only team and client link are required.
                var ptRel = row.ProjectTeamRel is null ? null : ToLegacyRel<Rel_Project_Team>(row.ProjectTeamRel);
                // Rows missing the team or the client-team link are skipped silently, so the
                // result may hold fewer entries than the wire sent.
                if (team is not null && ctRel is not null) result.Add(new Tuple3_TeamRel_Client_TeamRel_Project_Team(team, ctRel, ptRel));
            }
        }
        return AEToolResult<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }

    // Wire-to-legacy bridge for the Rel base: copies the link fields onto a fresh legacy rel.
    private static T? ToLegacyRel<T>(Telbevex_L1_Objects_GenericRel? src) where T : Rel, new()
    {
        if (src is null) return null;
        // RtA is cast to the legacy enum without a range check, so an unknown wire value becomes
        // an unnamed RelTypes value.
        return new T
        {
            id  = src.Id,
            idP = src.ParentId,
            idC = src.ChildId,
            rtA = (RelTypes)src.RtA,
            Seq = src.Seq,
            rtB = src.RtB,
            rtC = src.RtC
        };
    }
}
