/*
 * Converts an XER WBS import plan into an AE request body, posts it for the pipeline's current
 * user, project and team, and maps the reply into a flat result record. Task dates are sent as
 * invariant-culture yyyy-MM-dd strings. The dry-run flag is passed straight through, so AE decides
 * whether anything is persisted. A faulted response or a missing payload throws instead of
 * returning a failed result.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business.Xer;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using System.Globalization;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

public sealed record ImportP6ScheduleInput(XerWbsImportPlan Plan, bool DryRun);

/// <summary>
/// Counts come straight from AE's reply. TouchedWorkPackageIds is an empty list, not null, when AE
/// omits it.
/// </summary>
public sealed record ImportP6ScheduleResult(
    bool DryRun,
    bool MakesProjectP6Planned,
    int FoldersInFile,
    int FoldersCreated,
    int WorkPackagesInFile,
    int WorkPackagesCreated,
    int WorkPackagesUpdated,
    int WorkPackagesUnchanged,
    int WorkPackagesRelinked,
    int WorkPackagesParentDiffers,
    int WorkPackagesNotInFile,
    List<int> TouchedWorkPackageIds);

/// <summary>
/// AE/Wbs/ImportP6Schedule — sends an XER WBS import plan (nodes and tasks) to AE, which creates or
/// updates the matching folders and work packages and reports what it did per section.
/// <c>DryRun = true</c> reports what the import would do without persisting anything.
/// </summary>
public sealed class ImportP6ScheduleTool : IAETool<ImportP6ScheduleInput, ImportP6ScheduleResult>
{
    public string ToolId => "ae.wbs.import-p6-schedule";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <summary>
    /// The label follows DryRun, so a check run is not shown as an import.
    /// </summary>
    public string BusyLabel(ImportP6ScheduleInput input) => input.DryRun
        ? "Checking the P6 schedule..."
        : "Importing the P6 schedule...";

    public async Task<AEToolResult<ImportP6ScheduleResult>> ExecuteAsync(
        ImportP6ScheduleInput input, ToolContext ctx, CancellationToken ct)
    {
        // Needs the AE pipeline in the context services, as RequiresPipelines declares.
        var aePipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var apiClient = await aePipe.ApiAsync();

        // Nodes link to each other by Key and ParentKey, and tasks link to nodes by NodeKey.
        // Fields are copied as they are, with no validation here.
        var body = new Telbevex_L3_Operations_AE_P6ImportBody
        {
            Nodes = input.Plan.Nodes
                .Select(n => new Telbevex_L3_Operations_AE_P6ImportNode
                {
                    Key = n.Key,
                    ParentKey = n.ParentKey,
                    Name = n.Name
                })
                .ToList(),
            Tasks = input.Plan.Tasks
                .Select(t => new Telbevex_L3_Operations_AE_P6ImportTask
                {
                    TaskCode = t.TaskCode,
                    Name = t.Name,
                    NodeKey = t.NodeKey,
                    Start = t.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    Finish = t.Finish.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    DurationDays = t.DurationDays
                })
                .ToList()
        };

        // The database target is fixed to V6. User, project and team come from the pipeline's
        // session state.
        var response = await apiClient.Wbs_ImportP6Schedule_POSTAsync(
            aePipe.currentUser.id, aePipe.proj_id, aePipe.teamTelbevex_id,
            input.DryRun, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, body, ct);
        // The status in Item1 is checked before the payload in Item2 is read.
        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Wbs/ImportP6Schedule");
        var output = response?.Item2;
        if (output is null)
            throw new InvalidOperationException("AE/Wbs/ImportP6Schedule returned no result.");

        return AEToolResult<ImportP6ScheduleResult>.Ok(
            new ImportP6ScheduleResult(
                output.DryRun,
                output.MakesProjectP6Planned,
                output.FoldersInFile,
                output.FoldersCreated,
                output.WorkPackagesInFile,
                output.WorkPackagesCreated,
                output.WorkPackagesUpdated,
                output.WorkPackagesUnchanged,
                output.WorkPackagesRelinked,
                output.WorkPackagesParentDiffers,
                output.WorkPackagesNotInFile,
                output.TouchedWorkPackageIds?.ToList() ?? []),
            new TrafficRouterCallInfo(ToolId));
    }
}
