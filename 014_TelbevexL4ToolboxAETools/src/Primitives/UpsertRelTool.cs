using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Typed input for <see cref="UpsertRelTool"/>. Each Int64-mapped name is unambiguous.
/// </summary>
/// <param name="ParentId">AE.Id parent side of the relationship</param>
/// <param name="ChildId">AE.Id child side</param>
/// <param name="RelTypeId">Subtype of Rel</param>
/// <param name="RtB">Sub-key on parent side</param>
/// <param name="RtC">Sub-key on child side</param>
/// <param name="Seq">Sequence number of the relationship</param>
/// <param name="Target">Which DB to write to</param>
public sealed record UpsertRelInput(
    int ParentId,
    int ChildId,
    int RelTypeId,
    int RtB,
    int RtC,
    int Seq,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>
/// Inserts or updates a relationship through the API's Rel.Upsert endpoint.
/// </summary>
/// <remarks>
/// Returns the inserted/updated <see cref="Rel"/> on success, or <see langword="null"/>
/// when the API returns no id.
/// </remarks>
public sealed class UpsertRelTool : IAETool<UpsertRelInput, Rel>
{
    public string ToolId => "ae.rel.upsert";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Declared idempotent: sending the same input again is treated as an upsert of the same row.
    /// </summary>
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "rel"];
    public string BusyLabel(UpsertRelInput _) => "Saving...";

    public async Task<AEToolResult<Rel>> ExecuteAsync(
        UpsertRelInput input, ToolContext ctx, CancellationToken ct)
    {
        // Resolve picks the pipeline and the DB target that match input.Target, which defaults to
        // Live.
        var (pipe, dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();
        var result = await api.Rel_Upsert_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            dbTarget,
            new Telbevex_L3_Operations_RelUpsertInput
            {
                UserTelbevexId   = pipe.currentUser.id,
                ParentId    = input.ParentId,
                ChildId     = input.ChildId,
                RelTypeId   = input.RelTypeId,
                RelTypeB    = input.RtB,
                RelTypeC    = input.RtC,
                Seq         = input.Seq
            });

        // Faults are checked before Item2 is read. A faulted call throws here instead of returning
        // a failure result.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Rel/Upsert");

        // The API returns the inserted/updated row id. Wrap it back into a
        // strongly-typed Rel (RelFromType picks the concrete subtype based on
        // RelTypeId, so callers can downcast).
        var insertedId = result?.Item2?.Id ?? 0;
        // An id of 0 means no row id came back. The result is still Ok, but its value is null, so
        // callers must null-check before use.
        if (insertedId == 0)
        {
            // No id returned: succeed without a Rel.
            return AEToolResult<Rel>.Ok(default!, new TrafficRouterCallInfo(ToolId));
        }

        // The concrete Rel subtype comes from casting RelTypeId to RelTypes. Every field except id
        // is copied from the input, not read back from the API, so the returned Rel shows what was
        // sent.
        var rel       = Rel.RelFromType((RelTypes)input.RelTypeId);
        rel.id        = insertedId;
        rel.idP       = input.ParentId;
        rel.idC       = input.ChildId;
        rel.rtB       = input.RtB;
        rel.rtC       = input.RtC;
        rel.Seq       = input.Seq;
        return AEToolResult<Rel>.Ok(rel, new TrafficRouterCallInfo(ToolId));
    }
}
