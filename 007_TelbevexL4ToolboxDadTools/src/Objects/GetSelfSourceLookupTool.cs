/*
 * Fetches the self-source lookup strings for one object through the DAD API pipeline taken from
 * the tool context. The call passes the pipeline's current user, project and team ids together
 * with the input object id. The values are returned as a list in a successful tool result.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class GetSelfSourceLookupTool : IAETool<GetSelfSourceLookupInput, List<string>>
{
    public string ToolId => "dad.obj.self-source-lookup";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj" };
    public string BusyLabel(GetSelfSourceLookupInput _) => "Loading...";

    public async Task<AEToolResult<List<string>>> ExecuteAsync(GetSelfSourceLookupInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var raw = await api.Obj_SelfSourceLookup_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.XObjId);
        ApiShim.ThrowIfFaulted(raw?.Item1, "DAD/Obj/SelfSourceLookup");
        var traffic = new Telbevex.Base.TrafficRouterCallInfo(ToolId);
        // A null response, null payload or null Values collection each yield an empty list rather
        // than null, so callers can enumerate the result without a null check.
        var values = raw?.Item2?.Values is { } coll ? coll.ToList() : new List<string>();
        return AEToolResult<List<string>>.Ok(values, traffic);
    }
}
