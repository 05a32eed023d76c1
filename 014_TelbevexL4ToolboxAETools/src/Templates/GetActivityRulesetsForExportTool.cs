/*
 * Fetches the export rows of the activity rulesets under one parent folder id through the
 * ActivityExchange API and turns each row into a triple of folder path, ruleset and template.
 * ExecuteAsync takes the API client from the AeApiPipeline service and sends the parent id with
 * the session's user, project and team ids. It checks the response status, then converts each
 * row's simple ruleset and template objects to legacy objects through ApiShim.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Templates;

/// <summary>
/// Returns every activity ruleset under the specified parent folder, paired
/// with its activity template and folder path.
/// </summary>
/// <remarks>
/// Returns <c>List&lt;Tuple3&lt;string, ActivityRuleset, ActivityTemplate&gt;&gt;</c>;
/// Item1 is the folder path.
///
/// Identifies as <c>ae.templates.get-activity-rulesets-for-export</c>.
/// </remarks>
public sealed record GetActivityRulesetsForExportInput(int ParentId);

public sealed class GetActivityRulesetsForExportTool : IAETool<GetActivityRulesetsForExportInput, List<Tuple3_StringActivityRulesetActivityTemplate>>
{
    public string ToolId => "ae.templates.get-activity-rulesets-for-export";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite" };

    public string BusyLabel(GetActivityRulesetsForExportInput _) => "Loading rulesets for export...";

    public async Task<AEToolResult<List<Tuple3_StringActivityRulesetActivityTemplate>>> ExecuteAsync(
        GetActivityRulesetsForExportInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // pipe.currentUser is dereferenced here, so the session must have a current user before
        // this call.
        var resp = await api.Ruleset_ForExport_GETAsync(
            input.ParentId,
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // Item1 holds the call status and is checked before any row in Item2 is read.
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Ruleset/ForExport");

        var result = new List<Tuple3_StringActivityRulesetActivityTemplate>();
        // A missing payload or row list returns an empty list wrapped in Ok, which callers cannot
        // tell apart from a folder with no rulesets.
        if (resp?.Item2?.Rows is null) return AEToolResult<List<Tuple3_StringActivityRulesetActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        foreach (var row in resp.Item2.Rows)
        {
            // The as casts give null when a conversion yields another type. That null is stored in
            // the tuple and the row is still kept, so the result has one entry per row. A null
            // FolderPath becomes an empty string.
            var ruleset  = ApiShim.ToLegacyObjFromSimple(row.Ruleset)  as ActivityRuleset;
            var template = ApiShim.ToLegacyObjFromSimple(row.Template) as ActivityTemplate;
            result.Add(new Tuple3_StringActivityRulesetActivityTemplate(
                row.FolderPath ?? string.Empty,
                ruleset,
                template));
        }
        return AEToolResult<List<Tuple3_StringActivityRulesetActivityTemplate>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
