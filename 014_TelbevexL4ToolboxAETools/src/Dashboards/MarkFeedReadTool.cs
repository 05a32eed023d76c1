using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Mark updates in the feed as read.
/// </summary>
public sealed class MarkFeedReadTool : IAETool<MarkFeedReadInput, int>
{
    /// <summary>The stable tool identifier.</summary>
    public string ToolId => "ae.dashboards.feed-read.mark";

    /// <summary>This is a <see cref="ToolKind.Write"/>: it changes server state.</summary>
    public ToolKind Kind => ToolKind.Write;

    /// <summary>True: marking a feed read twice is a no-op the second time.</summary>
    public bool IsIdempotent => true;

    /// <summary>
    /// Requests the AE API connection from <see cref="ToolContext.Services"/>.
    /// </summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <summary>"Marking read..."</summary>
    public string BusyLabel(MarkFeedReadInput input) => "Marking read...";

    /// <summary>
    /// Marks the feed read, and reports how many rows were affected.
    /// </summary>
    /// <param name="input">The updates to mark; an empty list short-circuits to 0.</param>
    /// <param name="ctx">The tool's run context.</param>
    /// <param name="ct">Cancellation token.</param>
    public async Task<AEToolResult<int>> ExecuteAsync(MarkFeedReadInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null list is treated like an empty one, so a missing input never reaches the API and
        // the result is a zero count.
        var udeIds = input.UdeIds ?? [];
        if (udeIds.Count == 0)
            return AEToolResult<int>.Ok(0, new(ToolId));

        // The connection comes from the shared services; the tool only runs where that pipeline
        // was supplied, as RequiresPipelines declares.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        var res = await api
            .Ude_FeedRead_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6, udeIds)
            .ConfigureAwait(false);

        // A faulted reply throws here, before the count is read, so a failed call is never
        // reported as zero marked.
        ApiShim.ThrowIfFaulted(res?.Item1, "AE/Ude/Feed/Read");

        // The second half of the tuple is the operation's output; a missing count reads as 0.
        return AEToolResult<int>.Ok(res?.Item2?.MarkedCount ?? 0, new(ToolId));
    }
}
