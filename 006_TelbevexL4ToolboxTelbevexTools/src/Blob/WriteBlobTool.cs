/*
 * Uploads one file's bytes through the session pipeline's API client and returns the new blob's id
 * as the tool result. The pipeline supplies the user, project and team ids. ExecuteAsync wraps the
 * bytes in an in-memory stream, posts it, checks the reply's status part and then reads the id.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.Business;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Blob;

public sealed record WriteBlobInput(FileAddition File);

public sealed class WriteBlobTool : IAETool<WriteBlobInput, int> {
    public string ToolId => "telbevex.blob.write";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "blob"];
    public string BusyLabel(WriteBlobInput _) => "Uploading file...";

    public async Task<AEToolResult<int>> ExecuteAsync(WriteBlobInput input, ToolContext ctx, CancellationToken ct) {
        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api = await pipe.ApiAsync();
        var f = input.File;
        // A null BinaryData is sent as a zero-length stream, and dataLength below is then 0; a
        // 3-byte file sends dataLength 3.
        var bytes = f.BinaryData ?? Array.Empty<byte>();

        // The using disposal runs only when ExecuteAsync returns, after the awaited POST has
        // consumed the stream.
        using var stream = new MemoryStream(bytes);
        var fileParam = new FileParameter(stream);
        var result = await api.Blob_Write_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            dataLength: f.BinaryData?.Length ?? 0,
            filename: f.Filename ?? string.Empty,
            fileExtension: f.FileExtension ?? string.Empty,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
            file: fileParam);

        ApiShim.ThrowIfFaulted(result?.Item1, "Blob/Write");
        // A missing reply or payload gives id 0 inside an Ok result, not a failure.
        return AEToolResult<int>.Ok(result?.Item2?.BlobFileId ?? 0, new(ToolId));
    }
}
