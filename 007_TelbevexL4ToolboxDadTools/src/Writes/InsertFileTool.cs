/*
 * Uploads the raw bytes from an InsertFileInput to the write-file endpoint and returns the integer
 * the server sends back. The pipeline's current user, project and team ids scope the call, with no
 * database target. A faulted status throws before any result is built.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

public sealed class InsertFileTool : IAETool<InsertFileInput, int>
{
    public string ToolId => "dad.write.file";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];
    public string BusyLabel(InsertFileInput _) => "Uploading...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        InsertFileInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        // The stream wraps the input array and is disposed when the method returns, after the
        // awaited upload finishes.
        using var stream = new MemoryStream(input.Bytes);
        var file = new FileParameter(stream);
        var response = await api.Write_File_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE, file);
        ApiShim.ThrowIfFaulted(response?.Item1, "DAD/Write/File");
        // A null response or result gives 0.
        return AEToolResult<int>.Ok(response?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}
