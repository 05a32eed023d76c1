/*
 * Attaches a file reference, given by a binary id and a size, to an existing activity through the
 * ActivityExchange write API, and returns the new file id. It follows the same path as adding an
 * activity. The pipeline comes from the context, and the session's user, project and team ids are
 * sent before the input fields.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

/// <param name="ActivityId">Activity to attach to.</param>
/// <param name="BinaryId">Binary id.</param>
/// <param name="Length">File size in bytes.</param>
/// <param name="ShortFilenameNoExtension">Filename without extension.</param>
public sealed record AddFileInput(
    int ActivityId,
    int BinaryId,
    int Length,
    string ShortFilenameNoExtension);

/// <summary>
/// Add a file reference to an activity.
/// Returns the new file id.
/// </summary>
public sealed class AddFileTool : IAETool<AddFileInput, int>
{
    public string ToolId => "dad.write.add-file";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(DadApiPipeline)];
    public string[] Tags => ["dad", "write"];

    public string? BusyLabel(AddFileInput _) => "Saving...";

    public async Task<AEToolResult<int>> ExecuteAsync(
        AddFileInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_Int? result = await (await pipe.ApiAsync()).Write_AddFile_GETAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.ActivityId,
                input.BinaryId, input.Length,
                input.ShortFilenameNoExtension ?? string.Empty,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        // A fault in the call info throws, tagged with the AddFile route name, before any id is
        // read.
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Write/AddFile");
        // A null result that gets past the check yields file id 0 rather than an error.
        return AEToolResult<int>.Ok(
            result?.Item2 ?? 0,
            new TrafficRouterCallInfo(ToolId));
    }
}
