using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Templates;

/// <summary>
/// Resynchronizes the activity instances that use the specified template with
/// the template's current content. Returns true on success.
/// </summary>
/// <remarks>
/// Identifies as <c>ae.templates.resync-activities-with-template</c>.
/// A write tool; invalidates the pivot table since activity-instance data
/// changes.
/// </remarks>
public sealed record ResyncActivitiesWithTemplateInput(int TemplateId);

/// <summary>
/// Not idempotent: each call posts a resync, so the runner must not retry it blindly. It flags the
/// pivot table as stale because instance data changes.
/// </summary>
public sealed class ResyncActivitiesWithTemplateTool : IAETool<ResyncActivitiesWithTemplateInput, bool>
{
    public string ToolId => "ae.templates.resync-activities-with-template";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public bool InvalidatesPivotTable => true;

    public string BusyLabel(ResyncActivitiesWithTemplateInput _) => "Resyncing activities with template...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        ResyncActivitiesWithTemplateInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // The template id comes after the session ids here, unlike the ruleset reads, where the
        // input id comes first.
        var resp = await api.Ruleset_ResyncActivities_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.TemplateId,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // The result is true only when no fault is raised; any failure surfaces as an exception,
        // never as false.
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Ruleset/ResyncActivities");
        return AEToolResult<bool>.Ok(true, new TrafficRouterCallInfo(ToolId));
    }
}
