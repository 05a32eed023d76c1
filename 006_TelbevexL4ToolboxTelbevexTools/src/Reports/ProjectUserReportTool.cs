/*
 * Fetches the project user report for the pipeline's current user, project and team, and copies
 * each returned API row into the base data-result row type. The identifiers come from the
 * ActivityExchange pipeline resolved from the tool context, so that pipeline must be registered
 * before ExecuteAsync runs. The response status is checked through ApiShim before any rows are
 * read.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Reports;

public sealed class ProjectUserReportTool : IAETool<ProjectUserReportInput, System.Collections.Generic.List<global::Telbevex.Base.DataResults.spProjectUserReport_Row>>
{
    public string ToolId => "telbevex.projects.user-report";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "projects", "report", "composite"];
    public string BusyLabel(ProjectUserReportInput _) => "Building user report...";

    public async Task<AEToolResult<System.Collections.Generic.List<global::Telbevex.Base.DataResults.spProjectUserReport_Row>>> ExecuteAsync(
        ProjectUserReportInput input, ToolContext ctx, CancellationToken ct)
    {
        // This pipeline supplies the user id, project id and team id passed to the API call below,
        // alongside the caller's ReportContext.
        var pipeline = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipeline.ApiAsync();
        var response = await api.Projects_UserReport_GETAsync(
            pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, input.ReportContext,
            global::Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // Item1 holds the call status and Item2 the payload; the status is checked before the
        // payload is touched.
        ApiShim.ThrowIfFaulted(response?.Item1, "Projects/UserReport");
        List<spProjectUserReport_Row> result = new();
        // If the response or its row collection is null, the loop is skipped and an empty list is
        // returned as a success.
        var rows = response?.Item2?.Rows;
        if (rows != null)
        {
            foreach (var r in rows)
            {
                // Fields are copied one by one, with renamed members such as D mapping to d.
                result.Add(new spProjectUserReport_Row
                {
                    d = r.D,
                    LastLoggedIn = r.LastLoggedIn?.DateTime,
                    Role = r.Role,
                    Status = r.Status,
                    Team = r.Team,
                    Email = r.Email,
                    Version = r.Version,
                    AppInfo = r.AppInfo,
                });
            }
        }

        return AEToolResult<System.Collections.Generic.List<spProjectUserReport_Row>>.Ok(result,
            new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
/// Input for <see cref="ProjectUserReportTool"/>.
/// </summary>
public sealed record ProjectUserReportInput(int ReportContext);
