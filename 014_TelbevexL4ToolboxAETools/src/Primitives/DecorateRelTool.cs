/*
 * Returns one rel with its release status ids filled in. It resolves the AE handle and target,
 * then posts the rel and object ids along with the current user, project and team ids. After
 * checking for faults, it converts the returned rel to the legacy shape and copies both status ids
 * onto it.
 */
using System.Threading;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Rel = Telbevex.Base.Rel;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Migracja <c>ae.rel.decorate</c> — zwraca rel z ustawionymi polami
/// <c>child_release_status_id</c> i <c>parent_release_status_id</c>.
/// </summary>
public sealed class DecorateRelTool : IAETool<DecorateRelInput, Rel.Rel?>
{
    public string ToolId => "ae.rel.decorate";
    public ToolKind Kind => ToolKind.Primitive;
    public bool IsIdempotent => true;
    public string[] Tags { get; } = new[] { "ae", "primitive", "rel", "release" };

    public string? BusyLabel(DecorateRelInput input) => UiLabels.Loading;

    public async Task<AEToolResult<Rel.Rel?>> ExecuteAsync(
        DecorateRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var (ae, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await ae.ApiAsync().ConfigureAwait(false);
        var r = await api.Primitives_RelDecorat_RelId_POSTAsync(
            ae.currentUser.id, ae.proj_id, ae.teamTelbevex_id, input.RelId, input.ObjId, target)
            .ConfigureAwait(false);
        // Runs before the payload is read, so a faulted response raises instead of yielding a rel.
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Rel/Decorate");

        var data = r?.Item2;
        var rel = Telbevex.L4.Toolbox.AE.ApiAdapters.ApiRelAdapter.ToLegacyRel(data?.Rel)!;
        // The status ids come beside the rel in the response, not inside it, so they are set after
        // conversion.
        rel.child_release_status_id = data?.ChildReleaseStatusId;
        rel.parent_release_status_id = data?.ParentReleaseStatusId;
        return AEToolResult<Rel.Rel?>.Ok(rel, new Base.TrafficRouterCallInfo(ToolId));
    }
}
