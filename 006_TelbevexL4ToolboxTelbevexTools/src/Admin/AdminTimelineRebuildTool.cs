/*
 * Provides two admin tools that follow one pattern on the activity-exchange pipeline. Each gets
 * the pipeline and its API client, then calls an endpoint with the current user id and the input
 * project id. It checks the status in Item1 and returns Item2. One posts a timeline rebuild and
 * reports an integer; the other asks whether a project has snapshots. A missing payload falls back
 * to 0 or false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed class AdminTimelineRebuildTool : IAETool<AdminTimelineRebuildInput, int>
{
    public string ToolId => "telbevex.admin.timeline-rebuild";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "timeline", "rebuild"];
    public string BusyLabel(AdminTimelineRebuildInput a) => "Rebuilding snapshots...";

    public async Task<AEToolResult<int>> ExecuteAsync(AdminTimelineRebuildInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        // The input's project id picks whose timeline is rebuilt; with no current user, id 0 is
        // sent.
        var env = await api.Admin_TimelineRebuild_POSTAsync(pipe.currentUser?.id ?? 0, input.ProjId, Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(env?.Item1, "Telbevex/Admin/TimelineRebuild");
        // A null response or null Item2 becomes 0, so a 0 here cannot be told apart from an empty
        // reply.
        return AEToolResult<int>.Ok(env?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
/// Carries the project id whose snapshot state is queried.
/// </summary>
public sealed record AdminTimelineHasSnapshotsInput(int ProjId);

public sealed class AdminTimelineHasSnapshotsTool : IAETool<AdminTimelineHasSnapshotsInput, bool>
{
    public string ToolId => "telbevex.admin.timeline-has-snapshots";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "admin", "timeline", "read"];
    public string BusyLabel(AdminTimelineHasSnapshotsInput a) => "Checking snapshots...";

    public async Task<AEToolResult<bool>> ExecuteAsync(AdminTimelineHasSnapshotsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        var env = await api.Admin_TimelineHasSnapshots_GETAsync(pipe.currentUser?.id ?? 0, input.ProjId, Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(env?.Item1, "Telbevex/Admin/TimelineHasSnapshots");
        // A null response or value reports false, the same as a project with no snapshots.
        return AEToolResult<bool>.Ok(env?.Item2 ?? false, new TrafficRouterCallInfo(ToolId));
    }
}
