using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

/// <summary>
/// Read the allowed Rel matches for an RtA (and RtB) between a parent and a child. Useful for
/// populating combobox contents in the UI with what the server accepts. Returns a list of
/// <see cref="Rel"/> instances built from the server's rows.
/// </summary>
/// <remarks>
/// Wraps TelbevexRelGetMatches.
/// </remarks>
public sealed class TelbevexMatchRelTool : IAETool<TelbevexMatchRelInput, List<Rel>>
{
    public string ToolId => "telbevex.rel.matches";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    /// <summary>
    /// ExecuteAsync resolves this pipeline from ctx.Services, so it has to be registered before the
    /// tool runs.
    /// </summary>
    public Type[] RequiresPipelines => new[] { typeof(PipelineActivityExchange) };
    public string[] Tags => new[] { "telbevex", "rel", "composite" };

    public string BusyLabel(TelbevexMatchRelInput i) => "Loading...";

    /// <summary>
    /// The user, project and team come from the pipeline session, not the input, so the matches are
    /// always scoped to the current session.
    /// </summary>
    public async Task<AEToolResult<List<Rel>>> ExecuteAsync(TelbevexMatchRelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pl = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pl.ApiAsync();

        var resp = await api.Rel_Matches_GETAsync(
            untrusted_user_id: pl.currentUser.id,
            proj_id: pl.proj_id,
            teamTelbevex_id: pl.teamTelbevex_id,
            rtA: input.RtA,
            rtB: input.RtB,
            idP: input.IdP,
            idC: input.IdC,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);

        // A faulted response throws here, so the list below is built only from a successful call.
        ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Rel/Matches");
        return AEToolResult<List<Rel>>.Ok(
            ApiShim.ToLegacyRelsFromTelbevexRows(resp?.Item2?.Rels),
            new TrafficRouterCallInfo(ToolId));
    }
}
