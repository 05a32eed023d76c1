/*
 * Fetches several objects in one DAD API call by sending their ids as a single comma-separated
 * string. The returned object list is then projected to XObj values.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.External;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class GetXObjsTool : IAETool<GetXObjsInput, List<XObj>>
{
    public string ToolId => "dad.obj.batch";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj" };
    public string BusyLabel(GetXObjsInput _) => "Loading...";

    public async Task<AEToolResult<List<XObj>>> ExecuteAsync(GetXObjsInput input, ToolContext ctx, CancellationToken ct)
    {
        // A null or empty id list returns an empty list at once, without resolving the pipeline or
        // calling the API.
        if (input.XObjIds is null || input.XObjIds.Count == 0)
            return AEToolResult<List<XObj>>.Ok(new List<XObj>(), new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // For example, ids [4, 17, 9] become "4,17,9", and ids keep their order and any
        // duplicates.
        var idsCsv = string.Join(",", input.XObjIds);
        var raw = await api.Obj_Batch_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, idsCsv);
        ApiShim.ThrowIfFaulted(raw?.Item1, "DAD/Obj/Batch");
        var traffic = new Telbevex.Base.TrafficRouterCallInfo(ToolId);
        return AEToolResult<List<XObj>>.Ok(DadWrapperProjections.ToLegacyXObjs(raw?.Item2?.XObjs), traffic);
    }
}
