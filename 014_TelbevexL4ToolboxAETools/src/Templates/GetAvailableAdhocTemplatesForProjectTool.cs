/*
 * Loads the ad-hoc activity templates offered at the session's project scope and returns them as
 * legacy ActivityTemplate objects. The input record has no fields, so ExecuteAsync sends only the
 * session's user, project and team ids, taken from the AeApiPipeline service. It checks the
 * response status, then converts each returned row and enriches it with that row's extra fields.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Templates;

/// <summary>
/// Returns the ad-hoc activity templates available at project scope.
/// </summary>
/// <remarks>
/// Identifies as <c>ae.templates.get-available-adhoc-templates-for-project</c>.
///
/// Returns a typed <c>List&lt;ActivityTemplate&gt;</c>. Each template's
/// <c>RaiseVerb</c> and <c>RaiseDescription</c> are populated from the row
/// alongside the template object itself.
/// </remarks>
public sealed record GetAvailableAdhocTemplatesForProjectInput();

public sealed class GetAvailableAdhocTemplatesForProjectTool : IAETool<GetAvailableAdhocTemplatesForProjectInput, List<ActivityTemplate>>
{
    public string ToolId => "ae.templates.get-available-adhoc-templates-for-project";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(GetAvailableAdhocTemplatesForProjectInput _) => "Loading ad-hoc templates...";

    public async Task<AEToolResult<List<ActivityTemplate>>> ExecuteAsync(
        GetAvailableAdhocTemplatesForProjectInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        var resp = await api.Template_AdhocsForProject_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Template/AdhocsForProject");

        var result = new List<ActivityTemplate>();
        // A missing payload or template list returns an empty list wrapped in Ok, the same result
        // as a project with no ad-hoc templates.
        if (resp?.Item2?.Templates is null) return AEToolResult<List<ActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in resp.Item2.Templates)
        {
            // A row whose template does not convert to an ActivityTemplate is skipped, so the list
            // can be shorter than the response. For example, three rows with one failed conversion
            // give two templates.
            if (ApiShim.ToLegacyObjFromSimple(row.Template) is not ActivityTemplate t) continue;
            // System attributes are copied onto the converted object first. The row's raise verb
            // and description are then set on that same object before it is added.
            ApiShim.PopulateSystemAttsFromSimple(t, row.SystemAtts);
            t.RaiseVerb = row.RaiseVerb;
            t.RaiseDescription = row.RaiseDescription;
            result.Add(t);
        }
        return AEToolResult<List<ActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
