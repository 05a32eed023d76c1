using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

/// <summary>Container canonicalization shared by the data knobs.</summary>
internal static class KedgeContainment
{
    /// <summary>Batch-fetch objects with full payloads (mapped to the legacy <see cref="Obj"/>),
    /// skipping rows that do not map.</summary>
    internal static async Task<List<Obj>> GetObjsAsync(
        ActivityExchangeApiClient api, PipelineActivityExchange pipe,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget target, IReadOnlyList<int> ids, CancellationToken ct)
    {
        var result = new List<Obj>();
        // An empty id list returns at once, with no server call.
        if (ids.Count == 0) return result;
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_GenericObjList? bt =
            await api.Obj_GetBatch_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, target,
                new Telbevex_L3_Operations_ObjGetManyInput { Ids = ids.ToList() });
        ApiShim.ThrowIfFaulted(bt?.Item1, "Primitives/Obj/Batch");
        // A null row collection after a successful call is treated as no objects, not as an error.
        ICollection<Telbevex_L1_Objects_GenericObj>? rows = bt?.Item2;
        if (rows != null)
            foreach (Telbevex_L1_Objects_GenericObj g in rows)
            {
                // Rows that do not map to an Obj are dropped silently, so the result can be
                // shorter than ids and carries no positions matching them.
                Obj? o = ApiShim.ToLegacyObjFromGeneric(g);
                if (o != null) result.Add(o);
            }
        return result;
    }

    /// <summary>The schema thing type's <c>blob-manifest</c> data att id — the canonical
    /// attachment slot on a model or document node — or 0 when the type declares none. Read
    /// from the schema rather than hardcoded.</summary>
    internal static int OwnManifestSlot(KedgeSchema? schema, Obj? thing)
    {
        // Zero doubles as "no schema", "no thing" and "no blob-manifest att", so callers must
        // treat 0 as absent rather than as an id.
        if (schema is null || thing is null) return 0;
        ResolvedThingType? rt = KedgeSchemaLookups.FindThing(schema, (int)thing.A, thing.B, thing.C);
        // The att id match ignores case, and the first match wins if the type declares more than
        // one.
        return rt?.Atts.FirstOrDefault(a =>
            string.Equals(a.AttId, "blob-manifest", StringComparison.OrdinalIgnoreCase))?.Id ?? 0;
    }
}
