/*
 * Reads the view id of one object through the DAD API pipeline, passing the pipeline's current
 * user, project and team ids with the input object id. The integer is wrapped in a successful tool
 * result.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class GetViewIdTool : IAETool<GetViewIdInput, int>
{
    public string ToolId => "dad.obj.view-id";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj" };
    public string BusyLabel(GetViewIdInput _) => "Loading...";

    public async Task<AEToolResult<int>> ExecuteAsync(GetViewIdInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        var raw = await api.Obj_ViewId_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, input.XObjId);
        ApiShim.ThrowIfFaulted(raw?.Item1, "DAD/Obj/ViewId");
        var traffic = new Telbevex.Base.TrafficRouterCallInfo(ToolId);
        // A missing response or payload yields 0, so a returned 0 cannot be told apart from an
        // absent view id.
        var viewId = raw?.Item2?.ViewId ?? 0;
        return AEToolResult<int>.Ok(viewId, traffic);
    }
}
