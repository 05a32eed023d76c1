/*
 * Fetches one activity template from the activity exchange API and returns it as a legacy object.
 * ExecuteAsync resolves the AeApiPipeline from the tool context and gets a client from it. It
 * calls the template endpoint with the pipeline's current user, project and team ids against the
 * V6 target, then checks the response status. Finally it converts the returned template and stamps
 * the requested ruleset id onto it, so the result is null when the conversion does not produce an
 * ActivityTemplate.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Load an activity template by ruleset id, returning the typed
/// <see cref="ActivityTemplate"/> (subclass of Obj) the legacy shim
/// produces from the generated <c>Activity_Template_GETAsync</c> path.
///
/// <para>Pure READ. Idempotent; safe to auto-invoke.</para>
///
/// <para><b>Requires:</b> <see cref="AeApiPipeline"/>.</para>
/// </summary>
public sealed class GetActivityTemplateTool : IAETool<GetActivityTemplateInput, ActivityTemplate>
{
    public string ToolId => "ae.activities.get-activity-template";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetActivityTemplateInput _) => "Loading activity template...";

    public async Task<AEToolResult<ActivityTemplate?>> ExecuteAsync(
        GetActivityTemplateInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The pipeline is looked up in ctx.Services, so it must be registered there, which is what
        // RequiresPipelines declares.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();

        var generated = await client.Activity_Template_GETAsync(
            rulesetId: input.RulesetId,
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // Item1 holds the call status and is checked before Item2 is read; with a null response
        // the check receives null.
        ApiShim.ThrowIfFaulted(generated?.Item1, "AE/Activity/Template");

        var legacy = ApiShim.ToLegacyObjFromGeneric(generated?.Item2?.Template);
        // The as cast yields null for any other Obj subtype, and only a successful cast gets E set
        // to the requested ruleset id.
        var template = legacy as ActivityTemplate;
        if (template is not null) template.E = input.RulesetId;

        return AEToolResult<ActivityTemplate?>.Ok(template, new TrafficRouterCallInfo(ToolId));
    }
}
