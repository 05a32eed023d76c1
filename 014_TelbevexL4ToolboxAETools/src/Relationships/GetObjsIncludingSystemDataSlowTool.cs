using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// Loads objects by id together with their system data, using batched primitive calls.
/// </summary>
/// <remarks>
/// <para>
/// Composite: one L4 tool wraps a batched primitive pair (the C# analog of an sp-chain).
/// </para>
/// <para>
/// One <c>Obj_GetBatch_POST</c> call for all ids, then one
/// <c>Data_GetSystemAttsBatch_POST</c> per distinct TYPE IN THE RESULT — the legacy
/// per-type pattern, NOT per chunk and NOT per object (one object's system Atts of
/// multiple types each need their own call — bundling them into one call would be a
/// different answer). Result order = input id order; tolerates/drops ids that don't
/// resolve.
/// </para>
/// </remarks>
public sealed class GetObjsIncludingSystemDataSlowTool
    : IAETool<GetObjsIncludingSystemDataSlowInput, List<Obj>>
{
    public string ToolId => "ae.rel.get-objs-including-system-data-slow";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;

    public Type[]? RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(GetObjsIncludingSystemDataSlowInput i) => "Loading objects with system data...";

    public async Task<AEToolResult<List<Obj>>> ExecuteAsync(
        GetObjsIncludingSystemDataSlowInput input, ToolContext ctx, CancellationToken ct)
    {
        var result = new List<Obj>();
        // Non-positive ids are dropped before any call. Null input, or input with only
        // non-positive ids, returns an empty list without touching the api.
        var ids = (input.Ids ?? new List<int>()).Where(id => id > 0).ToList();
        if (ids.Count == 0)
            return AEToolResult<List<Obj>>.Ok(result, new TrafficRouterCallInfo(ToolId));

        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();
        const Telbevex_Api_ActivityExchange_Infrastructure_DbTarget target = Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6;

        // 1) one batched Obj_GetBatch replaces N x api.Obj_Get.
        var objBatch = await api.Obj_GetBatch_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
            new Telbevex_L3_Operations_ObjGetManyInput { Ids = ids });
        ApiShim.ThrowIfFaulted(objBatch?.Item1, "Primitives/Obj/Batch");

        // Keyed by id, so duplicate input ids map to one loaded object. The final loop then adds
        // that same instance once per occurrence.
        var byId = new Dictionary<int, Obj>(ids.Count);
        if (objBatch?.Item2 != null)
            foreach (var generic in objBatch.Item2)
            {
                var legacy = ApiShim.ToLegacyObjFromGeneric(generic);
                // A later entry with the same id overwrites an earlier one. Null conversions are
                // skipped, so those ids are missing from the result.
                if (legacy != null) byId[legacy.id] = legacy;
            }

        // 2) per distinct TYPE IN THE RESULT: one Data_GetSystemAttsBatch — never per chunk,
        //    never per object (an object's system Atts of multiple types are separate calls).
        foreach (var typeGroup in byId.Values.GroupBy(o => (int)o.A))
        {
            var attBatch = await api.Data_GetSystemAttsBatch_POSTAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
                new Telbevex_L3_Operations_DataGetSystemAttsManyInput
                {
                    ObjIds  = typeGroup.Select(o => o.id).ToList(),
                    ObjTypeId = typeGroup.Key
                });
            ApiShim.ThrowIfFaulted(attBatch?.Item1, "Primitives/Data/SystemAttsBatch");

            // Keyed by ObjId. Null entries and entries with a non-positive ObjId are ignored, and
            // a repeated ObjId keeps the last entry.
            var attsByObj = new Dictionary<int, List<DataAtt>>();
            if (attBatch?.Item2 != null)
                foreach (var slotGroup in attBatch.Item2)
                    if (slotGroup != null && slotGroup.ObjId > 0)
                        attsByObj[slotGroup.ObjId] = ApiShim.ToLegacyDataAttsFromSystemAtts(
                            slotGroup.SystemAtts, typeGroup.Key);

            foreach (var obj in typeGroup)
            {
                // Objects with no returned atts get an empty list rather than null.
                var objAtts = attsByObj.TryGetValue(obj.id, out var att) ? att : new List<DataAtt>();
                obj.SystemAtts = null;
                var slots = obj.SystemAtts;
                if (slots != null && slots.Count > 0)
                    foreach (var slot in slots)
                        slot.DataRec = objAtts.FirstOrDefault(d => d.id == slot.id && d.DataRec != null)?.DataRec;
                else
                    obj.SystemAtts = objAtts;
            }
        }

        // Walk the input ids, not the dictionary, so the output follows input order and unresolved
        // ids are skipped.
        foreach (var id in ids)
            if (byId.TryGetValue(id, out var o)) result.Add(o);
        return AEToolResult<List<Obj>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
