/*
 * Sends a batch of input items to the server in one bulk create request and returns the new object
 * ids that the server reports. ExecuteAsync resolves the pipe and database target from the context
 * and the input's Target, converts each item and its attribute values into generated-client
 * request items, and posts them with the pipe's user, project and team ids. The fault part of the
 * response is checked before the id list is read.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using AEC = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Saves many objects with initial attribute values in one batch.
/// Returns the list of NEW object ids reported by the server.
/// </summary>
public sealed class CreateManyObjsWithAttsTool : IAETool<CreateManyObjsWithAttsInput, System.Collections.Generic.List<int>>
{
    public string ToolId => "ae.obj.create-many-with-atts";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public string[] Tags => new[] { "ae", "primitive", "obj", "bulk" };
    public string BusyLabel(CreateManyObjsWithAttsInput input) => $"Saving {input.Items.Count} item(s)...";

    public async System.Threading.Tasks.Task<AEToolResult<System.Collections.Generic.List<int>>> ExecuteAsync(
        CreateManyObjsWithAttsInput input,
        ToolContext ctx,
        System.Threading.CancellationToken ct)
    {
        // A null or empty item list returns an empty list straight away, with no pipe resolution
        // or API call. Call info keyed by ToolId is still attached.
        if (input.Items == null || input.Items.Count == 0)
        {
            return AEToolResult<System.Collections.Generic.List<int>>.Ok(
                new System.Collections.Generic.List<int>(),
                new Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }

        var (pipe, dbTarget) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await pipe.ApiAsync();

        var items = new System.Collections.Generic.List<AEC.Telbevex_L3_Operations_ObjCreateManyWithAttsItem>(input.Items.Count);
        foreach (var it in input.Items)
        {
            // An item whose Atts is null gets an empty list rather than null, so every request
            // item carries an Atts list.
            var atts = new System.Collections.Generic.List<AEC.Telbevex_L3_Operations_DataAttValue>(it.Atts?.Count ?? 0);
            if (it.Atts != null)
            {
                foreach (var a in it.Atts)
                {
                    // Kind is cast numerically to the generated DataKind enum, so the input kind's
                    // numeric values must line up with that enum. Value is passed through
                    // unchanged as Raw.
                    atts.Add(new AEC.Telbevex_L3_Operations_DataAttValue
                    {
                        AttId = a.AttId,
                        Value = new AEC.Telbevex_L1_Objects_DataKindValue { Kind = (AEC.Telbevex_L1_Schema_Model_DataKind)a.Kind, Raw = a.Value }
                    });
                }
            }
            // A is sent as ObjTypeId, and a null D is sent as an empty string.
            items.Add(new AEC.Telbevex_L3_Operations_ObjCreateManyWithAttsItem
            {
                ObjTypeId = it.A,
                B = it.B,
                C = it.C,
                D = it.D ?? string.Empty,
                E = it.E,
                Atts = atts
            });
        }

        var result = await api.Obj_CreateManyWithAtts_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            dbTarget,
            new AEC.Telbevex_L3_Operations_ObjCreateManyWithAttsInput { UserTelbevexId = pipe.currentUser.id, Items = items });

        // Item1 is passed to ApiShim.ThrowIfFaulted under this operation's label before Item2 is
        // read.
        ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Obj/CreateManyWithAtts");
        // A null result, payload or NewObjIds gives an empty list rather than null. Otherwise the
        // ids are copied into a new list.
        var ids = result?.Item2?.NewObjIds;
        return AEToolResult<System.Collections.Generic.List<int>>.Ok(
            ids != null ? new System.Collections.Generic.List<int>(ids) : new System.Collections.Generic.List<int>(),
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
