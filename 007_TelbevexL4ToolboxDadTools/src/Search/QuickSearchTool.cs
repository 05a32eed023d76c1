/*
 * Runs a quick text search through the DAD API and returns the hits as XObj objects. ExecuteAsync
 * gets the API client and the user, project and team ids from the context's DadApiPipeline, sends
 * the search text and result cap, checks the reply status with ApiShim.ThrowIfFaulted, then
 * converts each hit with DadWrapperProjections.ToLegacyXObj.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Search;

/// <summary>
/// MaxResultCount defaults to 100 and is passed to the API unchanged.
/// </summary>
public sealed record QuickSearchInput(string SearchText, int MaxResultCount = 100);

public sealed class QuickSearchTool : IAETool<QuickSearchInput, List<XObj>>
{
    public string ToolId      => "dad.search.quick";
    public ToolKind Kind      => ToolKind.Read;
    public bool IsIdempotent  => true;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags      => ["dad", "search"];
    public string BusyLabel(QuickSearchInput input) => $"Searching for '{input.SearchText}'...";

    public async Task<AEToolResult<List<XObj>>> ExecuteAsync(
        QuickSearchInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api  = await pipe.ApiAsync();
        var r = await api.Search_Quick_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            input.SearchText, input.MaxResultCount,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(r?.Item1, "DAD/Search/Quick");
        // A null reply, payload or Hits list falls back to an empty list, so the tool returns an
        // empty Ok list rather than null.
        var hits = r?.Item2?.Hits ?? new List<Telbevex_L3_Operations_Dad_QuickSearchHit>();
        return AEToolResult<List<XObj>>.Ok(
            hits.Select(DadWrapperProjections.ToLegacyXObj).ToList(),
            new TrafficRouterCallInfo(ToolId));
    }
}
