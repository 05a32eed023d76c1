/*
 * Fetches the views of one layer through the DAD API pipeline, scoped to that pipeline's current
 * user, project and team, and returns them as legacy XObj objects. The pipeline is looked up from
 * the context's services. The response status goes to ApiShim.ThrowIfFaulted before the payload is
 * converted.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Layers;

public sealed class GetViewsForLayerTool : IAETool<GetViewsForLayerInput, List<XObj>>
{
    public string ToolId => "dad.layer.views";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "layer"];

    public string BusyLabel(GetViewsForLayerInput _) => "Loading...";

    public async Task<AEToolResult<List<XObj>>> ExecuteAsync(
        GetViewsForLayerInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // A null or empty ViewSubTypes list is sent as an empty string, and a list such as
        // ["a","b"] is sent as "a,b".
        var ret = await api.Layer_Views_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.LayerId,
            input.ViewSubTypes is { Count: > 0 } v ? string.Join(",", v) : string.Empty,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE
        );

        ApiShim.ThrowIfFaulted(ret?.Item1, "DAD/Layer/Views");

        // A missing payload still returns Ok, with null data instead of an empty list.
        return AEToolResult<List<XObj>>.Ok(
            ret?.Item2 == null ? null : DadWrapperProjections.ToLegacyXObjs(ret.Item2.Views), new TrafficRouterCallInfo(ToolId));
    }
}
