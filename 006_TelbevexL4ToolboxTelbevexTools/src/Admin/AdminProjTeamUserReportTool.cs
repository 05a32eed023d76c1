/*
 * Builds a user report for one project from two calls to the same report endpoint, one with
 * context 1 for project users and one with context 2 for team users. Extra pivot-tree and
 * activity-type sections come from a second endpoint. GetReportRows copies each API row into
 * spProjectUserReport_Row and returns null when there is no payload. ExecuteAsync then swaps that
 * null for an empty list. A failure while fetching the sections is swallowed, but a fault in
 * either core call propagates out of ExecuteAsync.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed class AdminProjTeamUserReportTool
    : IAETool<AdminProjTeamUserReportInput, ProjectUserReportData>
{
    /// <summary>
    /// Values passed as the context argument to select project or team rows.
    /// </summary>
    private const int ContextProj = 1;
    private const int ContextTeam = 2;

    public string ToolId => "telbevex.admin.proj-team-user-report";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "report", "read", "composite"];

    public string? BusyLabel(AdminProjTeamUserReportInput _) => "Loading user report...";

    public async Task<AEToolResult<ProjectUserReportData>> ExecuteAsync(
        AdminProjTeamUserReportInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var aePipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await aePipeline.ApiAsync();

        // With no current user the requests are sent with id 0.
        var userId = aePipeline.currentUser?.id ?? 0;

        // The project rows are fetched first, then the team rows. The ?? fallback means both lists
        // are always non-null, even when the endpoint returns no payload.
        var data = new ProjectUserReportData
        {
            ProjectUsers = await GetReportRows(api, userId, input.ProjId, ContextProj)
                ?? new List<spProjectUserReport_Row>(),
            TeamUsers    = await GetReportRows(api, userId, input.ProjId, ContextTeam)
                ?? new List<spProjectUserReport_Row>(),
        };

        // Optional: layer in composite report sections if the report
        // endpoints are available. Soft-fails so the core report still
        // returns when these are missing.
        try
        {
            var response = await api.Admin_ProjTeamUserReportAeSections_GETAsync(userId, input.ProjId, DbTarget.ActivityExchange);
            ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/ProjTeamUserReportAeSections");
            var sections = response?.Item2;
            // When the sections payload is null, the three section properties keep the values
            // ProjectUserReportData starts with.
            if (sections is not null)
            {
                data.ProjectPivotTrees = AdminConvert.PivotTreeReportRows(sections.ProjectPivotTrees);
                data.TeamPivotTrees    = AdminConvert.PivotTreeReportRows(sections.TeamPivotTrees);
                data.ActivityTypes     = AdminConvert.ActivityTypeReportRows(sections.ActivityTypes);
            }
        }
        catch (Exception)
        {
            // Report optional; swallow so the core report still succeeds.
        }

        return AEToolResult<ProjectUserReportData>.Ok(data, new TrafficRouterCallInfo(ToolId));
    }

    private static async Task<List<spProjectUserReport_Row>?> GetReportRows(
        ActivityExchangeApiClient api,
        int userId,
        int projId,
        int context)
    {
        var response = await api.Admin_ProjTeamUserReport_GETAsync(userId, projId, context, DbTarget.ActivityExchange);
        // Unlike the sections call, nothing catches a fault here, so the whole report fails.
        ApiShim.ThrowIfFaulted(response?.Item1, "Telbevex/Admin/ProjTeamUserReport");
        var rows = response?.Item2;
        // Returning null rather than an empty list lets the caller supply its own fallback.
        if (rows is null) return null;

        var list = new List<spProjectUserReport_Row>();
        foreach (var r in rows)
        {
            list.Add(new spProjectUserReport_Row
            {
                d            = r.D,
                LastLoggedIn = r.LastLoggedIn?.DateTime,
                Team  = r.Team,
                Status = r.Status,
                Role  = r.Role,
                Email = r.Email,
                Version = r.Version,
                AppInfo = r.AppInfo,
            });
        }
        return list;
    }
}
