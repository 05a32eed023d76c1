using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Reports;

/// <summary>
/// Fold the mid-tier **Activity/StateTimeline** relation (p-gr23): the per-snapshot-date
/// count of activities per defined state in a scope. Rows carry <c>SnapshotDate</c> /
/// <c>State</c> / <c>ActivityCount</c>.
///
/// Caller-Source (&lt;= 50): reads the mid-tier aeTemps.<c>TAEGraph_StateTimeline</c>, so
/// <see cref="ActivityStateTimelineInput.TempTableRef"/> selects which temp table to read.
/// </summary>
public sealed class ActivityStateTimelineTool : IAETool<ActivityStateTimelineInput, List<ActivityStateTimelineRow>> {

	public string ToolId => "ae.report.activity-state-timeline";
	public ToolKind Kind => ToolKind.Read;
	public bool IsIdempotent => true;
	public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

	public string BusyLabel(ActivityStateTimelineInput _) => "Loading timeline...";

	public async Task<AEToolResult<List<ActivityStateTimelineRow>>> ExecuteAsync(ActivityStateTimelineInput input,
		   ToolContext ctx, CancellationToken ct) {
		PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
		ActivityExchangeApiClient client = await pipe.ApiAsync().ConfigureAwait(false);
		// The source is always DbTarget.V6, and a null TempTableRef is sent as an empty
		// string.
		var resp = await client.Activity_StateTimeline_GETAsync(pipe.currentUser.id,
			    pipe.proj_id, pipe.teamTelbevex_id, input.ScopeId, input.TempTableRef ?? string.Empty,
			    DbTarget.V6).ConfigureAwait(false);
		// Faults throw here, so an empty result below means the scope had no rows, not that the
		// call failed.
		ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Activity/StateTimeline");
		List<ActivityStateTimelineRow> rows = new();
		// A null payload yields an empty list rather than null, so callers can iterate the result
		// without checking.
		if(resp?.Item2 != null) {
			foreach(var x in resp.Item2) {
				rows.Add(new ActivityStateTimelineRow {
					SnapshotDate = x.SnapshotDate.DateTime, State = x.State, ActivityCount = x.ActivityCount,
				});
			}
		}
		return AEToolResult<List<ActivityStateTimelineRow>>.Ok(rows, new(ToolId));
	}
}
