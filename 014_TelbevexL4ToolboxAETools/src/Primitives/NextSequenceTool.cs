using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Migracja <c>ae.rel.next-sequence</c> — pobiera kolejny numer sekwencji relacji w
/// przestrzeni <c>(rel_type_id, parent_id)</c>.
/// Idempotentne — nie zmienia stanu.
/// Zwraca int, domyślnie <c>0</c> gdy API nie zwróci wyniku.
/// </summary>
public sealed class NextSequenceTool : IAETool<NextSequenceInput, int>
{
    public string ToolId => "ae.rel.next-sequence";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "rel" };

    public string? BusyLabel(NextSequenceInput input) => "Loading...";

    /// <summary>
    /// Resolves the target database and client per call, then fetches with the current user,
    /// project and team ids.
    /// </summary>
    public async Task<AEToolResult<int>> ExecuteAsync(
        NextSequenceInput input, ToolContext ctx, CancellationToken ct)
    {
        var (ae, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await ae.ApiAsync().ConfigureAwait(false);
        var r = await api.Rel_NextSequence_GETAsync(
            ae.currentUser.id, ae.proj_id, ae.teamTelbevex_id,
            input.RelTypeId, input.ParentId, target).ConfigureAwait(false);
        // A faulted first tuple element throws here, before the value is read, so a failed call
        // never yields the fallback 0.
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Rel/NextSequence");
        // A missing response or missing value becomes 0, so callers cannot tell "no result" from a
        // returned 0.
        return AEToolResult<int>.Ok(r?.Item2 ?? 0, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
