/*
 * Fetches the file attached to one DAD object and converts it to the legacy BlobFile shape. A
 * non-positive id returns a successful null result without touching the pipeline or the API.
 * Otherwise the pipe supplies the user, project and team ids, and the IncludeBinaryData flag is
 * forwarded as given. A faulted response throws through ApiShim before DadWrapperProjections
 * converts the output.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class LoadXObjFileTool : IAETool<LoadXObjFileInput, BlobFile>
{
    public string ToolId => "dad.obj.file";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[]? RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj", "file" };

    public string BusyLabel(LoadXObjFileInput input) => "Loading file...";

    public async Task<AEToolResult<BlobFile>> ExecuteAsync(LoadXObjFileInput input, ToolContext ctx, CancellationToken ct)
    {
        // An id of 0 or below, such as XObjId 0, short-circuits to Ok(null) rather than an error,
        // so callers must handle a null file.
        if (input.XObjId <= 0)
        {
            return AEToolResult<BlobFile>.Ok(null, new TrafficRouterCallInfo(ToolId));
        }

        var pipeline = ctx.Services.Get<DadApiPipeline>();
        var pipe = pipeline.Pipe;
        var api = await pipe.ApiAsync();

        var tuple = await api.Obj_File_GETAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            xOBJ_ID: input.XObjId,
            includeBinaryData: input.IncludeBinaryData);

        ApiShim.ThrowIfFaulted(tuple?.Item1, "DAD/Obj/File");
        var output = tuple?.Item2;
        return AEToolResult<BlobFile>.Ok(DadWrapperProjections.ToLegacyBlobFile(output), new TrafficRouterCallInfo(ToolId));
    }
}
