/*
 * Asks the server to process imports for a list of ids and returns the server's triples as
 * Tuple3_IntIntString values. The ids travel on a GET call as one comma-separated string, scoped
 * by the pipeline's user, project and team ids. A faulted status throws before any list is built.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

public sealed record ProcessImportInput(List<int> DadUids);

public sealed class ProcessImportTool : IAETool<ProcessImportInput, List<Tuple3_IntIntString>>
{
    public string ToolId => "dad.write.process-import";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];
    public string BusyLabel(ProcessImportInput _) => "Processing import...";

    public async Task<AEToolResult<List<Tuple3_IntIntString>>> ExecuteAsync(
        ProcessImportInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // Ids [4, 7] become "4,7", while a null or empty list sends "0".
        string dadUidsCsv = input.DadUids is { Count: > 0 }
            ? string.Join(",", input.DadUids)
            : "0";
        var response = await api.Write_ProcessImport_GETAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            dadUidsCsv, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(response?.Item1, "DAD/Write/ProcessImport");
        var list = new List<Tuple3_IntIntString>();
        // A null result yields an empty list, and a null third element in any triple is stored as
        // an empty string.
        if (response?.Item2 is not null)
        {
            foreach (var t in response.Item2)
                list.Add(new Tuple3_IntIntString(t.Item1, t.Item2, t.Item3 ?? string.Empty));
        }
        return AEToolResult<List<Tuple3_IntIntString>>.Ok(list, new TrafficRouterCallInfo(ToolId));
    }
}
