/*
 * Exposes the DAD AddRefFile write as a tool. It follows the same path as the binary variant:
 * pipeline from the context, session ids plus CheckOnly, FileId, AeProjectId and ParentId to the
 * generated endpoint, then the fault check and the returned integer.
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

/// <summary>Insert or locate the file row and return its id.</summary>
public sealed record AddRefFileInput(int CheckOnly, int FileId, int AeProjectId, int ParentId);

public sealed class AddRefFileTool : IAETool<AddRefFileInput, int>
{
    public string ToolId => "dad.write.add-ref-file";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];
    public string? BusyLabel(AddRefFileInput _) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(AddRefFileInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange p = ctx.Services.Get<DadApiPipeline>().Pipe;
        // No text fields are sent here, so no null-to-empty conversion is needed; the target is
        // DB_NONE.
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Int? result = await (await p.ApiAsync())
            .Write_AddRefFile_GETAsync(
                p.currentUser.id, p.proj_id, p.teamTelbevex_id,
                input.CheckOnly, input.FileId, input.AeProjectId, input.ParentId,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        // The fault label names this endpoint, so a reported fault can be told apart from the
        // binary variant's.
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Write/AddRefFile");
        // A null reply or null Item2 gives 0.
        return AEToolResult<int>.Ok(result?.Item2 ?? 0, new TrafficRouterCallInfo(ToolId));
    }
}
