/*
 * Loads one object's folder hierarchy paths and blob files through a single composite read, then
 * maps the reply DTOs into display records. The object is fetched first so its own manifest slot
 * can be computed. That slot is sent along with the current user, project and team ids and the
 * depth cap.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

/// <summary>
/// Resolve a per-object Kedge snapshot: the folder hierarchies above the object and
/// every blob file on it, in one routed <c>KedgeThing_Context_GET</c> call over a
/// single session. The tool first resolves the owner object and its own manifest
/// slot, then makes the composite call with that slot.
/// </summary>
public sealed class ThingContextTool : IAETool<ThingContextInput, KedgeThingContext>
{
    public string ToolId => "ae.kedge.thing-context";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => new[] { "composite", "kedge", "hierarchy", "blob" };
    public string BusyLabel(ThingContextInput a) => "Loading object context...";

    public async Task<AEToolResult<KedgeThingContext>> ExecuteAsync(
        ThingContextInput input, ToolContext ctx, CancellationToken ct)
    {
        var ro = new TrafficRouterCallInfo(ToolId);
        // Ids of zero or below skip every network call and still return success with an empty
        // context.
        if (input.ObjId <= 0)
            return AEToolResult<KedgeThingContext>.Ok(KedgeThingContext.Empty, ro);

        var (api, dbt) = PrimitivePipe.Resolve(ctx, input.Target);
        var client = await api.ApiAsync();
        // Only the first object returned for the id is used.
        var obj = (await KedgeContainment.GetObjsAsync(client, api, dbt, new[] { input.ObjId }, ct)).FirstOrDefault();
        int slot = KedgeContainment.OwnManifestSlot(input.Schema, obj);

        var reply = await client.KedgeThing_Context_GETAsync(
            input.ObjId, api.currentUser.id, api.proj_id, api.teamTelbevex_id, slot,
            input.MaxDepth, dbt, ct);
        // The reply's fault part is checked under this route label before its payload is read.
        ApiShim.ThrowIfFaulted(reply?.Item1, "AE/KedgeThing/Context");
        var resp = reply?.Item2;
        // A missing payload or a not-found answer gives the same empty success result as a bad id,
        // not an error.
        if (resp == null || !resp.Found)
            return AEToolResult<KedgeThingContext>.Ok(KedgeThingContext.Empty, ro);

        // Null hierarchy or segment arrays become empty lists, so a path with no segments still
        // keeps its root folder name and id.
        var paths = (resp.Hierarchies ?? System.Array.Empty<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeHierarchyPathDto>())
            .Select(h => new KedgeHierarchyPath(h.RootFolderName, h.RootFolderId,
                (h.Segments ?? System.Array.Empty<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeHierarchySegmentDto>())
                    .Select(s => new KedgeHierarchySegment(s.Id, s.Name)).ToList()))
            .ToList();
        // Each file keeps its origin: derived flag, source name, source depth and source object
        // id.
        var files = (resp.Files ?? System.Array.Empty<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Controllers_AE_KedgeThingController_KedgeInheritedFileDto>())
            .Select(f => new KedgeBlobFileDisplay(f.FileName, f.Extension, f.SizeBytes,
                f.BlobFileObjId, f.BlobRowId, f.IsDerived, f.SourceName, f.SourceDepth, f.SourceObjId))
            .ToList();
        return AEToolResult<KedgeThingContext>.Ok(new KedgeThingContext(paths, files), ro);
    }
}
