using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record MatchRelInput(
    int RtA,
    int RtB,
    int IdP,
    int IdC,
    ToolDbTarget Target = default);

/// <summary>
/// Multi-row link search. Wraps the server's two relationship-list endpoints:
/// <c>Rel_ChildrenByParent</c> (RtA + IdP) and
/// <c>Rel_ParentsByChild</c> (RtA + IdC). Pass at least one of IdP/IdC (both
/// zero is rejected); when IdP is set the children of that parent are loaded.
/// An optional <c>RtB</c> filters on the related type.
/// </summary>
public sealed class MatchRelTool : IAETool<MatchRelInput, List<Rel>>
{
    public string ToolId => "ae.rel.match";
    public ToolKind Kind => default;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "ae", "primitive", "rel", "composite" };
    public string? BusyLabel(MatchRelInput input) => "Loading...";

    public async Task<AEToolResult<List<Rel>>> ExecuteAsync(MatchRelInput input, ToolContext ctx, CancellationToken ct)
    {
        // With neither id positive there is no endpoint to choose, so the call fails with an
        // exception instead of returning an empty list.
        if (input.IdP <= 0 && input.IdC <= 0)
            throw new System.ArgumentException(
                "ae.rel.match requires at least one of IdP / IdC to be non-zero.");

        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        IEnumerable<Rel> raw;
        // IdP wins when both ids are positive: children of the parent are loaded, and IdC is
        // applied afterwards as a filter.
        if (input.IdP > 0)
        {
            var result = await api.Rel_ChildrenByParent_GETAsync(
                idP:       input.IdP,
                rtA:       input.RtA,
                untrusted_user_id: pipe.currentUser.id,
                proj_id: pipe.proj_id,
                teamTelbevex_id: pipe.teamTelbevex_id,
                target:  target);
            ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Rel/ChildrenByParent");
            raw = ApiShim.ToLegacyRels(result?.Item2);
        }
        else
        {
            var result = await api.Rel_ParentsByChild_GETAsync(
                idC:       input.IdC,
                rtA:       input.RtA,
                untrusted_user_id: pipe.currentUser.id,
                proj_id: pipe.proj_id,
                teamTelbevex_id: pipe.teamTelbevex_id,
                target:  target);
            ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Rel/ParentsByChild");
            raw = ApiShim.ToLegacyRels(result?.Item2);
        }

        // The related-type filter runs on the client after loading; an RtB of zero or less keeps
        // every type.
        var rels = raw.ToList();
        if (input.RtB > 0)
            rels = rels.Where(r => r.rtB == input.RtB).ToList();
        // When the caller asks for one specific (IdP, IdC) pair we still get a
        // collection back — post-filter here so only that pair is returned.
        if (input.IdP > 0 && input.IdC > 0)
            rels = rels.Where(r => r.idC == input.IdC && r.idP == input.IdP).ToList();

        return AEToolResult<List<Rel>>.Ok(rels, new(ToolId));
    }
}
