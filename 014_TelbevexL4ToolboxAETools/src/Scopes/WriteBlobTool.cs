/*
 * Uploads a file's bytes as a blob and returns the blob file id the server reports. ExecuteAsync
 * resolves the pipeline and database target from the context and the input's target, then posts
 * the bytes as a stream with their length, name and extension. A faulted response throws;
 * otherwise the id is wrapped in a success result.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

/// <summary>
/// Workflow primitivec-wp04: upload a binary file as a blob via **Blob/Write**.
/// Returns the issued <c>BlobFileId</c> (0 when no file was supplied). Idempotent = false.
/// </summary>
public sealed class WriteBlobTool : IAETool<WriteBlobInput, int> {

	public string ToolId => "ae.blob.write";
	public ToolKind Kind => ToolKind.Write;
	/// <summary>
	/// Marked non-idempotent because repeating a call sends the upload again.
	/// </summary>
	public bool IsIdempotent => false;

	public string BusyLabel(WriteBlobInput input) => "Uploading " + (input.File?.Filename ?? "file") + "...";
	public string[] Tags => new[] { "composite", "blob" };

	public async Task<AEToolResult<int>> ExecuteAsync(WriteBlobInput input, ToolContext ctx,
		               CancellationToken ct) {
		// With no file, no request is sent and 0 comes back as a success, the same value as a
		// response lacking an id.
		if(input.File == null) { return AEToolResult<int>.Ok(0, new(ToolId)); }

		(PipelineActivityExchange pipe, DbTarget dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
		ActivityExchangeApiClient client = await pipe.ApiAsync().ConfigureAwait(false);

		using MemoryStream ms = new(input.File.BinaryData ?? Array.Empty<byte>());
		// Null BinaryData becomes an empty stream, and the length argument is 0 in that case, so
		// the declared size matches the stream.
		FileParameter fp = new(ms);
		var resp = await client.Blob_Write_POSTAsync(pipe.currentUser.id,
			pipe.proj_id, pipe.teamTelbevex_id,
			input.File.BinaryData?.Length ?? 0,
			input.File.Filename ?? string.Empty,
			input.File.FileExtension ?? string.Empty,
			dbTarget,
			fp).ConfigureAwait(false);
		ApiShim.ThrowIfFaulted(resp?.Item1, "Primitives/Blob/Write");
		// A null response or payload yields 0 instead of throwing.
		return AEToolResult<int>.Ok(resp?.Item2?.BlobFileId ?? 0, new(ToolId));
	}
}
