/*
 * Creates a single object with an empty attribute list, then builds a local Obj for it and fills
 * in its system attributes with a second API call. ExecuteAsync posts the create request and reads
 * the new id. If the id is nonzero, it constructs an Obj from A, copies the input fields onto it,
 * and fetches system attributes for that id. The fetch must come after the create because it needs
 * the returned id.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using AEC = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Saves a new object with its initial E value. Atts are not accepted here.
/// </summary>
public sealed class CreateObjWithAttsTool : IAETool<CreateObjWithAttsInput, Telbevex.Base.Objects.Obj>
{
    public string ToolId => "ae.obj.create-with-atts";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public string[] Tags => new[] { "ae", "primitive", "obj" };
    public string BusyLabel(CreateObjWithAttsInput _) => "Saving...";

    public async System.Threading.Tasks.Task<AEToolResult<Telbevex.Base.Objects.Obj>> ExecuteAsync(
        CreateObjWithAttsInput input,
        ToolContext ctx,
        System.Threading.CancellationToken ct)
    {
        var (pipe, dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        var result = await api.Obj_CreateWithAtts_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            dbTarget,
            new AEC.Telbevex_L3_Operations_ObjCreateWithAttsInput
            {
                UserTelbevexId = pipe.currentUser.id,
                ObjTypeId = input.A,
                B = input.B,
                C = input.C,
                D = input.D ?? string.Empty,
                E = input.E,
                Atts = System.Array.Empty<AEC.Telbevex_L3_Operations_DataAttValue>()
            });

        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Obj/CreateWithAtts");
        // A missing result or payload counts as id 0.
        var newId = result?.Item2?.Id ?? 0;
        // An id of 0 means nothing was created. The tool returns Ok with a null value and skips
        // the system-attribute fetch.
        if (newId == 0)
        {
            return AEToolResult<Telbevex.Base.Objects.Obj>.Ok(null, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }

        Telbevex.Base.Objects.Obj created;
        // If ObjFromType returns null or throws, a plain Obj with A set is used instead. The
        // server has already saved the object at this point, so building the local copy does not
        // fail the call.
        try { created = Telbevex.Base.Objects.Obj.ObjFromType((Telbevex.Base.Objects.ObjTypes)input.A) ?? new Telbevex.Base.Objects.Obj { A = (Telbevex.Base.Objects.ObjTypes)input.A }; }
        catch { created = new Telbevex.Base.Objects.Obj { A = (Telbevex.Base.Objects.ObjTypes)input.A }; }
        // These fields are taken from the input, not read back from the server. A null D becomes
        // an empty string, matching what was sent.
        created.id = newId;
        created.B = input.B;
        created.C = input.C;
        created.D = input.D ?? string.Empty;
        created.E = input.E;

        // Fetch the system-att list for the new obj so SystemAtts is filled for callers.
        var saResult = await api.Data_GetSystemAtts_GETAsync(
            newId,
            input.A,
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            dbTarget);

        // The fault check runs before conversion. The conversion is given A as the object type.
        ApiShim.ThrowIfFaulted(saResult?.Item1, "Primitives/Data/GetSystemAtts");
        created.SystemAtts = ApiShim.ToLegacyDataAttsFromSystemAtts(saResult?.Item2, input.A);

        return AEToolResult<Telbevex.Base.Objects.Obj>.Ok(created, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
