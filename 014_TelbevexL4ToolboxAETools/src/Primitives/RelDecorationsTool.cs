/*
 * Fetches the decoration links for a batch of RelIds in one API call and maps each returned row to
 * a RelDecorationLink pair. A null or empty id list returns an empty result straight away.
 * Otherwise the pipe is resolved, the ids are posted, and faults are checked before the rows are
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using AE = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>One rel-decoration link as <c>(RelId, ObjId)</c> — mirrors api <c>Telbevex_L3_Operations_RelDecoration</c>.</summary>
public sealed record RelDecorationLink(int RelId, int ObjId);

/// <summary>
/// RelIds may be null or empty, and ExecuteAsync handles both the same way.
/// </summary>
public sealed record RelDecorationsInput(
    IReadOnlyList<int> RelIds, ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// Fetch rel-decoration links for a SET of RelIds — L3 <c>Rel_DecorationsBatch</c> (<c>/Rel/DecorationsBatch</c>).
/// </summary>
public sealed class RelDecorationsTool : IAETool<RelDecorationsInput, System.Collections.Generic.List<RelDecorationLink>>
{
    public string ToolId => "ae.rel.decorations";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "rel"];
    public string? BusyLabel(RelDecorationsInput a) => "Loading...";

    public async Task<AEToolResult<System.Collections.Generic.List<RelDecorationLink>>> ExecuteAsync(
        RelDecorationsInput input, ToolContext ctx, CancellationToken ct)
    {
        // Returning before PrimitivePipe.Resolve means an empty request never calls the API, e.g.
        // RelIds = [] gives Ok with zero links.
        if (input.RelIds is null || input.RelIds.Count == 0)
            return AEToolResult<System.Collections.Generic.List<RelDecorationLink>>.Ok(
                new System.Collections.Generic.List<RelDecorationLink>(), new(ToolId));
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();
        var resp = await api.Rel_DecorationsBatch_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            target: target,
            data: input.RelIds.ToList());
        ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Rel/DecorationsBatch");
        // A null response or row list counts as no links, so callers get an empty list, never
        // null.
        var rows = resp?.Item2 ?? new System.Collections.Generic.List<AE::Telbevex_L3_Operations_RelDecoration>();
        return AEToolResult<System.Collections.Generic.List<RelDecorationLink>>.Ok(
            rows.Select(l => new RelDecorationLink(l.RelId, l.ObjId)).ToList(), new(ToolId));
    }
}
