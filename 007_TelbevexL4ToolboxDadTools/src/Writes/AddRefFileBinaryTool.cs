/*
 * Exposes one DAD write as a tool. It takes the DadApiPipeline from the tool context, calls the
 * generated AddRefFileBinary endpoint with the session's user, project and team ids followed by
 * every input field, passes the reply's call info to the fault check, and returns the reply's
 * integer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

/// <summary>Insert or locate a file-binary and return its id.</summary>
public sealed record AddRefFileBinaryInput(int CheckOnly, int FileId, int AeProjectId, int ParentId,
                                            int BinaryId, int IsCompressed, string FileExtension, int Length, string OriginalName);

public sealed class AddRefFileBinaryTool : IAETool<AddRefFileBinaryInput, int>
{
    public string ToolId => "dad.write.add-ref-file-binary";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];
    public string? BusyLabel(AddRefFileBinaryInput _) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(AddRefFileBinaryInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange p = ctx.Services.Get<DadApiPipeline>().Pipe;
        // Null FileExtension or OriginalName are sent as empty strings, so the request always
        // carries both text parameters; DB_NONE is passed as the database target.
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Int? result = await (await p.ApiAsync())
            .Write_AddRefFileBinary_GETAsync(
                p.currentUser.id, p.proj_id, p.teamTelbevex_id,
                input.CheckOnly, input.FileId, input.AeProjectId, input.ParentId,
                input.BinaryId, input.IsCompressed,
                input.FileExtension ?? "", input.Length, input.OriginalName ?? "",
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        // The reply's call info goes through the fault check before its id is read; when the whole
        // reply is null, null is passed.
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Write/AddRefFileBinary");
        // If the reply or its Item2 is null, the result is 0. The returned call info is a new one
        // tagged with ToolId, not the one from the reply.
        return AEToolResult<int>.Ok(result?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}
