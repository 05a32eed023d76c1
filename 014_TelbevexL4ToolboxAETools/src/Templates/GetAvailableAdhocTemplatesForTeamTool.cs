/*
 * Loads the ad-hoc activity templates for one team, given by id, and returns them as legacy
 * ActivityTemplate objects. The row conversion, skipping and enrichment match the project-scope
 * tool; only the request differs.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Templates;

/// <summary>
/// Returns the ad-hoc activity templates scoped to a specific team.
/// </summary>
/// <remarks>
/// Identifies as <c>ae.templates.get-available-adhoc-templates-for-team</c>.
/// </remarks>
public sealed record GetAvailableAdhocTemplatesForTeamInput(int TeamTelbevexId);

public sealed class GetAvailableAdhocTemplatesForTeamTool : IAETool<GetAvailableAdhocTemplatesForTeamInput, List<ActivityTemplate>>
{
    public string ToolId => "ae.templates.get-available-adhoc-templates-for-team";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(GetAvailableAdhocTemplatesForTeamInput _) => "Loading team ad-hoc templates...";

    public async Task<AEToolResult<List<ActivityTemplate>>> ExecuteAsync(
        GetAvailableAdhocTemplatesForTeamInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // Both the session's team id and the requested TeamTelbevexId are sent, so the team being
        // queried is kept separate from the team the session belongs to.
        var resp = await api.Template_AdhocsForTeam_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.TeamTelbevexId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Template/AdhocsForTeam");

        var result = new List<ActivityTemplate>();
        // A missing payload or template list returns an empty list wrapped in Ok.
        if (resp?.Item2?.Templates is null) return AEToolResult<List<ActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in resp.Item2.Templates)
        {
            // A row whose template does not convert to an ActivityTemplate is skipped rather than
            // added as null. System attributes are copied before the raise fields are set.
            if (ApiShim.ToLegacyObjFromSimple(row.Template) is not ActivityTemplate t) continue;
            ApiShim.PopulateSystemAttsFromSimple(t, row.SystemAtts);
            t.RaiseVerb = row.RaiseVerb;
            t.RaiseDescription = row.RaiseDescription;
            result.Add(t);
        }
        return AEToolResult<List<ActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
