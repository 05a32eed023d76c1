/*
 * Loads the project list for startup selection by calling the ActivityExchange startup endpoint
 * with the pipeline's current user, project and team ids, then maps each returned row into a
 * ProjectSelectionRow. The client, asset, project and team values go through ApiShim's legacy
 * object conversion, while the integer fields are copied unchanged.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Loads the project list for the app startup project selection. Idempotent read.
/// </summary>
public sealed class ProjectSelectionTool
    : IAETool<ProjectSelectionInput, IReadOnlyList<ProjectSelectionRow>>
{
    public string ToolId => "telbevex.startup.project-selection";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    /// <summary>
    /// The request is built from the pipeline's current ids, so the same input can yield different
    /// rows when that state changes.
    /// </summary>
    public string[] Tags => ["telbevex", "startup", "app-state-dependent"];

    public string BusyLabel(ProjectSelectionInput _) => "Loading projects...";

    public async Task<AEToolResult<IReadOnlyList<ProjectSelectionRow>>> ExecuteAsync(
        ProjectSelectionInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline must already be available in the context services, since its ids and API
        // client drive the call.
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();

        var api = await pipeline.ApiAsync();
        var response = await api.AppStartup_ProjectSelection_GETAsync(
            pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,
            global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

        // The status in Item1 is checked before any rows are mapped.
        ApiShim.ThrowIfFaulted(response?.Item1, "AppStartup/ProjectSelection");

        // A null response or null row collection is replaced by an empty list, so the tool then
        // returns an empty success rather than failing.
        var rows = (response?.Item2?.Rows ?? new List<global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Telbevex_ProjectSelectionRow>())
            .Select(r => new ProjectSelectionRow(
                ApiShim.ToLegacyObjFromGeneric(r.Client), ApiShim.ToLegacyObjFromGeneric(r.Asset), ApiShim.ToLegacyObjFromGeneric(r.Project), ApiShim.ToLegacyObjFromGeneric(r.Team),
                r.ParentUserRelId, r.TeamStatus, r.TeamRole, r.PendingAccessRequests))
            .ToList();
        // The result call info is tagged with this tool's ToolId.
        return AEToolResult<IReadOnlyList<ProjectSelectionRow>>.Ok(rows, new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
