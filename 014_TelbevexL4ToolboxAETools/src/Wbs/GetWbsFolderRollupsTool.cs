/*
 * Reads the per-folder WBS rollups for the current project through the AE API pipeline and turns
 * each returned folder row into a WbsFolderRollup record. ExecuteAsync takes the pipeline from the
 * context services and gets an API client. It makes one FolderRollups GET scoped by the pipeline's
 * user, project and team, plus the input's root and scope table. The status part of the reply goes
 * to ApiShim.ThrowIfFaulted before any rows are read. Each row's state-count lists become
 * dictionaries, and the list is returned as an Ok result tagged with the tool id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Shims;
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Wrap around Wbs/FolderRollups: reads the per-folder rollup data the Gantt renders
/// directly (span accumulators, activity counts, state histograms) in one call.
/// </summary>
public sealed class GetWbsFolderRollupsTool
    : IAETool<GetWbsFolderRollupsInput, List<WbsFolderRollup>>
{
    /// <inheritdoc />
    public string ToolId => "ae.wbs.get-folder-rollups";

    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Read;

    /// <inheritdoc />
    public bool IsIdempotent => true;

    /// <inheritdoc />
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    /// <inheritdoc />
    public string[] Tags => new[] { "composite" };

    /// <inheritdoc />
    public string BusyLabel(GetWbsFolderRollupsInput input) => "Reading the WBS...";

    /// <inheritdoc />
    public async Task<AEToolResult<List<WbsFolderRollup>>> ExecuteAsync(
        GetWbsFolderRollupsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var output = await api.Wbs_FolderRollups_GETAsync(
            pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            rootId: input.RootId,
            scopeTable: input.ScopeTable,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // The fault check comes before Item2 is touched, so a faulted reply is never mapped as
        // folder data.
        ApiShim.ThrowIfFaulted(output?.Item1, "AE/Wbs/FolderRollups");

        var rollups = new List<WbsFolderRollup>();
        // A null reply or a null Folders list ends in an empty list, not an error.
        var rows = output?.Item2?.Folders;
        if (rows is not null)
        {
            foreach (var r in rows)
            {
                var stateCounts = new Dictionary<int, int>();
                var stateRows = r.StateCounts;
                if (stateRows is not null)
                {
                    foreach (var sc in stateRows)
                    {
                        // The indexer overwrites, so a repeated state keeps its last count, and
                        // there is no duplicate-key exception: rows (2,5) then (2,3) give {2:3}.
                        stateCounts[sc.State] = sc.Count;
                    }
                }

                // The dictionary stays null when no scope rows came back, so ShownStateCounts
                // falls back to StateCounts. A present but empty list gives an empty dictionary,
                // and ShownActivityCount is then 0, not ActivityCount.
                Dictionary<int, int>? scopeStateCounts = null;
                var scopeRows = r.ScopeStateCounts;
                if (scopeRows is not null)
                {
                    scopeStateCounts = new Dictionary<int, int>();
                    foreach (var sc in scopeRows)
                    {
                        scopeStateCounts[sc.State] = sc.Count;
                    }
                }

                // A null Name becomes an empty string, so every record has a non-null Name.
                rollups.Add(new WbsFolderRollup(
                    FolderId: r.FolderId,
                    ParentId: r.ParentId,
                    Level: r.Level,
                    Name: r.Name ?? string.Empty,
                    HasChildren: r.HasChildren,
                    WpCount: r.WpCount,
                    MinPlannedStartTicks: r.MinPlannedStartTicks,
                    MaxPlannedFinishTicks: r.MaxPlannedFinishTicks,
                    MinActualStartTicks: r.MinActualStartTicks,
                    MaxActualFinishTicks: r.MaxActualFinishTicks,
                    ActivityCount: r.ActivityCount,
                    ApprovedCount: r.ApprovedCount,
                    StartedCount: r.StartedCount,
                    MinDueDateTicks: r.MinDueDateTicks,
                    MaxDueDateTicks: r.MaxDueDateTicks,
                    stateCounts,
                    scopeStateCounts));
            }
        }

        return AEToolResult<List<WbsFolderRollup>>.Ok(
            rollups, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
