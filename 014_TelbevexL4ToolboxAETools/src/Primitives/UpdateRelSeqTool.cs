/*
 * Sets the seq column of one relationship found by its parent, child and RtA values instead of its
 * own id. The children of IdP under RtA are fetched first, and the first row whose idC equals IdC
 * is picked. Its id then drives a single Rel_UpdateField_POST that writes Seq, so the lookup must
 * finish before the update.
 */
using System.Linq;
using System.Threading;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Generated = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record UpdateRelSeqInput(
    int RtA,
    int IdP,
    int IdC,
    int Seq,
    ToolDbTarget Target = ToolDbTarget.AE);

public sealed class UpdateRelSeqTool : IAETool<UpdateRelSeqInput, bool>
{
    public string ToolId => "ae.rel.update-seq";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "rel", "composite"];

    public string BusyLabel(UpdateRelSeqInput a) => "Saving...";

    public async System.Threading.Tasks.Task<AEToolResult<bool>> ExecuteAsync(UpdateRelSeqInput input, ToolContext ctx, CancellationToken ct)
    {
        var (pipe, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        // IdP is passed before RtA here, the reverse of their order in the input record.
        var listResult = await api.Rel_ChildrenByParent_GETAsync(
            input.IdP,
            input.RtA,
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            target);
        ApiShim.ThrowIfFaulted(listResult?.Item1, "Primitives/Rel/ChildrenByParent");

        // If several children share IdC, only the first returned row is updated; e.g. IdP 7, IdC
        // 12, Seq 3 finds the child with idC 12 under parent 7 and writes seq 3 to that row's id.
        var rel = ApiShim.ToLegacyRels(listResult?.Item2)
            .FirstOrDefault(r => r.idC == input.IdC);
        // No matching child means nothing is written, yet the result is still Ok(true).
        if (rel is null)
            return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var updResult = await api.Rel_UpdateField_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            target,
            new Generated.Telbevex_L3_Operations_RelUpdateFieldInput
            {
                Id = rel.id,
                Updates = new[]
                {
                    new Generated.Telbevex_L0_Storage_MSSQL_Model_ColumnUpdate { Column = "seq", Value = input.Seq }
                },
            });
        ApiShim.ThrowIfFaulted(updResult?.Item1, "Primitives/Rel/UpdateField");
        return AEToolResult<bool>.Ok(true, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
