/*
 * Replaces a folder object's file attachments in one write: the entries are serialized into
 * manifest text, and one set-value call on the Activity Exchange API stores that text as a single
 * data value. The input record supplies the folder id, the entries and the database target. The
 * tool then resolves a pipe and target, builds the manifest, posts the call and reports success.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

public sealed record SetFolderFilesInput(
    int FolderObjId,
    IReadOnlyList<KedgeBlobManifestEntry>? Entries,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary><c>ae.kedge.folder-set-files</c> — overwrite a project folder's file
/// attachments (the <c>blob-manifest</c> JSON) as one whole value.</summary>
public sealed class SetFolderFilesTool : IAETool<SetFolderFilesInput, bool>
{
    public string ToolId => "ae.kedge.folder-set-files";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Repeating the call with the same entries stores the same value, because the manifest
    /// replaces the stored value as a whole.
    /// </summary>
    public bool IsIdempotent => true;
    public string[] Tags => ["kedge", "blob"];

    public string BusyLabel(SetFolderFilesInput a) => "Attaching files...";

    public async Task<AEToolResult<bool>> ExecuteAsync(
        SetFolderFilesInput input, ToolContext ctx, CancellationToken ct)
    {
        var callinfo = new TrafficRouterCallInfo(ToolId);
        // A folder id of zero or less returns success before any pipe is resolved or any API call
        // is made, so nothing is written.
        if (input.FolderObjId <= 0) return AEToolResult<bool>.Ok(true, callinfo);
        (var pipe, var target) = PrimitivePipe.Resolve(ctx, input.Target);
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        // Null entries are treated as an empty list, so the stored manifest is overwritten with an
        // empty one rather than left unchanged.
        string manifest = KedgeProjection.WriteBlobManifest(input.Entries ?? Array.Empty<KedgeBlobManifestEntry>());

        var w =
            await api.Data_SetValue_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
                new Telbevex_L3_Operations_DataSetValueInput
                {
                    UserTelbevexId = pipe.currentUser.id,
                    AttId = 1,
                    ObjId = input.FolderObjId,
                    Value = new Telbevex_L1_Objects_DataKindValue
                    {
                        Kind = Telbevex_L1_Schema_Model_DataKind.text,
                        Raw = manifest
                    }
                });
        ApiShim.ThrowIfFaulted(w?.Item1, "Primitives/Data/SetValue");
        return AEToolResult<bool>.Ok(true, callinfo);
    }
}
