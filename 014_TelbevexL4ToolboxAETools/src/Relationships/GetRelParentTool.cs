using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships
{
    /// <summary>
    /// Input for <see cref="GetRelParentTool"/>. Mirrors the legacy
    /// <c>rel_GetParent_CO(rt_a, rt_b, idP, idC)</c> semantics — the call filters
    /// by source child, source relationship type A and optionally by source
    /// relationship type B; when supplied, the rel's parent id picks the row.
    /// </summary>
    public sealed record GetRelParentInput(int RtA, int RtB, int IdP, int IdC);

    /// <summary>
    /// Reads one rel row from the server through the generated REST client.
    /// </summary>
    public sealed class GetRelParentTool : IAETool<GetRelParentInput, Tier1>
    {
        /// <inheritdoc />
        public string ToolId => "ae.rel.get-parent";
        /// <inheritdoc />
        public ToolKind Kind => ToolKind.Read;
        /// <inheritdoc />
        public bool IsIdempotent => true;
        /// <inheritdoc />
        public Type[] RequiresPipelines => new Type[] { typeof(AeApiPipeline) };
        /// <inheritdoc />
        public string? BusyLabel(GetRelParentInput input) => "Loading rel parent...";

        /// <inheritdoc />
        public async Task<AEToolResult<Tier1>> ExecuteAsync(GetRelParentInput input, ToolContext ctx, CancellationToken ct)
        {
            // Fast-fail on caller error: a non-positive idC would silently fall through to
            // SP defaults and surface misleading "success with null data" (empty list).
            if (input.IdC <= 0)
                return AEToolResult<Tier1>.Ok(null, new TrafficRouterCallInfo(ToolId));

            // The pipeline supplies the user, project and team identity sent on every call, so the
            // input needs no ids beyond the rel filter.
            var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
            var api = await pipe.ApiAsync();

            // RtB of zero or less is sent as null so the server skips the type-B filter; only RtA
            // is ever placed in the type list.
            var result = await api.Rel_Tier1_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, new Telbevex_L3_Operations_RelTier1Input
            {
                SourceChildId = input.IdC,
                RelTypeIds    = new[] { input.RtA },
                SourceRelTypeB = input.RtB > 0 ? input.RtB : (int?)null,
            });
            // The fault check runs before the rows are read, so a server fault throws rather than
            // reading as an empty result.
            ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Rel/Tier1");

            var rows = result?.Item2?.Rows;
            // A missing payload and an empty row list both map to a successful null result, not an
            // error.
            if (rows is null || rows.Count == 0) return AEToolResult<Tier1>.Ok(null, new TrafficRouterCallInfo(ToolId));

            // With IdP set, only a row whose rel parent matches is accepted, and none matching
            // gives null rather than falling back to the first row. IdP of zero or less takes the
            // first row in server order.
            var row = input.IdP > 0 ? rows.FirstOrDefault(r => r.Rel?.ParentId == input.IdP)
                                    : rows.FirstOrDefault();
            return AEToolResult<Tier1>.Ok(row is null ? null : ApiShim.ToLegacyTier1(row), new TrafficRouterCallInfo(ToolId));
        }
    }
}
