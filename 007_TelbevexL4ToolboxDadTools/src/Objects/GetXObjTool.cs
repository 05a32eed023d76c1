/*
 * Fetches a single object through the DAD API pipeline and converts the response payload to the
 * XObj type with DadWrapperProjections.ToLegacyXObj before returning it.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.External;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class GetXObjTool : IAETool<GetXObjInput, XObj>
{
    public string ToolId => "dad.obj.xobj";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj" };
    public string BusyLabel(GetXObjInput _) => "Loading...";

    public async Task<AEToolResult<XObj>> ExecuteAsync(GetXObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var raw = await api.Obj_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.XObjId);
        // The status part of the response goes through ApiShim.ThrowIfFaulted under the label
        // DAD/Obj/Fetch before the payload is projected.
        ApiShim.ThrowIfFaulted(raw?.Item1, "DAD/Obj/Fetch");
        var traffic = new Telbevex.Base.TrafficRouterCallInfo(ToolId);
        // raw?.Item2 can be null here, and ToLegacyXObj decides what a null payload becomes.
        return AEToolResult<XObj>.Ok(DadWrapperProjections.ToLegacyXObj(raw?.Item2), traffic);
    }
}
