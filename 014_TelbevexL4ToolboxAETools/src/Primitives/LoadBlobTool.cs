/*
 * Reads a blob's bytes through the API of the session that Resolve picks for the input's target,
 * and checks the response for faults before reading its data.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using static Telbevex.L4.Toolbox.AE.Tools.Primitives.PrimitivePipe;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>Loads a blob's binary data. Empty array when BlobId doesn't exist.</summary>
public sealed class LoadBlobTool : IAETool<LoadBlobInput, byte[]>
{
    public string ToolId => "ae.blob.load";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "blob"];

    public async Task<AEToolResult<byte[]>> ExecuteAsync(LoadBlobInput input, ToolContext ctx, CancellationToken ct)
    {
        // Ids of zero or less return an empty array without opening an API connection.
        if (input.BlobId <= 0) return AEToolResult<byte[]>.Ok([], new(ToolId));
        var (pae, t) = Resolve(ctx, input.Target);
        var api = await pae.ApiAsync();
        var r = await api.Blob_Load_GETAsync(input.BlobId, pae.currentUser.id, pae.proj_id, pae.teamTelbevex_id, t);
        ApiShim.ThrowIfFaulted(r?.Item1, "Primitives/Blob/Load");
        // A null response, body or BinaryData all become an empty array, so callers never receive
        // null.
        return AEToolResult<byte[]>.Ok(r?.Item2?.BinaryData ?? [], new(ToolId));
    }
    public string? BusyLabel(LoadBlobInput a) => "Loading file...";
}
