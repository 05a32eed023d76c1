using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// Workflow primitive gr-rel07: resolve a set of (member, parent, user) id keys to their
/// extended member/user objects (including land unit) via mid-tier
/// **Rel/FindExtendedForTelbevex**. Exact resolver; empty keys short-circuit to an empty list.
/// </summary>
public sealed class FindExtendedObjectsForTelbevexRelationsTool : IAETool<ExtendedObjectsForTelbevexRelationsInput, List<RelParentUserExtended>> {

	public string ToolId => "ae.rel.find-extended-objects-for-telbevex-relations";
	public ToolKind Kind => ToolKind.Read;
	public bool IsIdempotent => true;
	public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

	public string BusyLabel(ExtendedObjectsForTelbevexRelationsInput _) => "Loading member details...";

	public async Task<AEToolResult<List<RelParentUserExtended>>> ExecuteAsync(
		       ExtendedObjectsForTelbevexRelationsInput input, ToolContext ctx, CancellationToken ct) {
		// Null and empty key lists both return an empty list without touching the pipeline, so no
		// service lookup or request happens.
		if(input.Keys == null || input.Keys.Count == 0) {
			return AEToolResult<List<RelParentUserExtended>>.Ok(new(), new(ToolId));
		}

		PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
		ActivityExchangeApiClient client = await pipe.ApiAsync().ConfigureAwait(false);

		// The request always targets DbTarget.V6; the keys are converted to their wire form
		// before sending.
		var resp = await client.Rel_FindExtendedForTelbevex_POSTAsync(pipe.currentUser.id,
			    pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
			    ExtendedObjectsWire.Keys(input)).ConfigureAwait(false);

		// The status is checked before the payload is converted, so a faulted call throws rather
		// than yielding partial objects.
		ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Rel/FindExtendedForTelbevex");
		return AEToolResult<List<RelParentUserExtended>>.Ok(
			    ExtendedObjectsWire.Objects(resp?.Item2), new(ToolId));
	}
}
