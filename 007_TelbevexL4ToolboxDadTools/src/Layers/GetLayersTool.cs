/*
 * Lists the current project's layers through the DAD API and turns each one into an XObj row.
 * ExecuteAsync resolves DadApiPipeline from the context services, gets the API client from its
 * pipe, and sends the pipe's current user, project and team ids to the list call. A faulted
 * response is raised through ApiShim before any output is read. A missing output or layer list
 * gives an empty list, not null.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.Dad.Tools.Layers;

public sealed class GetLayersTool : IAETool<GetLayersInput, List<XObj>>
{
    public string ToolId => "dad.layer.list";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[]? RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "layer" };

    public string BusyLabel(GetLayersInput input) => "Loading...";

    public async Task<AEToolResult<List<XObj>>> ExecuteAsync(GetLayersInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline is looked up by the type that RequiresPipelines declares.
        var pipeline = ctx.Services.Get<DadApiPipeline>();
        var pipe = pipeline.Pipe;
        var api = await pipe.ApiAsync();

        var tuple = await api.Layer_List_GETAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id);

        ApiShim.ThrowIfFaulted(tuple?.Item1, "DAD/Layer/List");
        var output = tuple?.Item2;

        var rows = new List<XObj>();
        var layers = output?.Layers;
        if (layers != null)
        {
            foreach (var l in layers)
            {
                // Each layer maps to the legacy shape with A fixed to the DAD object type, as every
                // world object; B carries the layer's own type.
                rows.Add(new XObj
                {
                    id = l.Id,
                    A = ObjTypes.DADXObj,
                    B = l.IdType,
                    C = l.IdSubType,
                    D = l.Description ?? string.Empty,
                    E = l.IdTeam,
                    Project = l.ProjectId,
                });
            }
        }

        // The result is Ok even when no layers came back, with the tool id as call info.
        return AEToolResult<List<XObj>>.Ok(rows, new TrafficRouterCallInfo(ToolId));
    }
}
