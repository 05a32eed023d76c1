using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.L4.Toolbox.AE.Schema;

/// <summary>
/// Resolves kedge schema from an AE database through <c>QueryObjsTool</c> (the four kedge
/// object types) and <c>GetObjRawValuesManyTool</c> (their raw values).
///
/// Stateless: the object sets are queried again on every call.
/// </summary>
public sealed class KedgeSchemaResolver
{
    private readonly ToolDispatcher _dispatcher;

    /// <param name="dispatcher">Must reach the AE server that holds the target database.</param>
    public KedgeSchemaResolver(ToolDispatcher dispatcher) => _dispatcher = dispatcher;

    // AE object types of the kedge schema objects.
    private const int ThingType     = 4;
    private const int DatumType     = 5;
    private const int RelType       = 6;
    private const int SchemaSetType = 7;

    public async Task<KedgeSchema> ResolveAsync(ToolDbTarget target, CancellationToken ct)
    {
        // The four queries run one after another, each awaited before the next starts.
        var things  = await QueryAsync(ThingType, target, ct);
        var dats    = await QueryAsync(DatumType, target, ct);
        var rels    = await QueryAsync(RelType, target, ct);
        var schemas = await QueryAsync(SchemaSetType, target, ct);

        var rawById = new Dictionary<int, IReadOnlyList<RawAttValue>>();
        // Ids from all four sets go into one batch, so a single raw-values call covers every
        // object.
        var ids = things.Concat(dats).Concat(rels).Concat(schemas).Select(o => o.id).ToList();
        // With no objects the raw-values call is skipped and the assembler gets an empty map.
        if (ids.Count > 0)
        {
            var raw = await _dispatcher.Execute<GetObjRawValuesManyInput, List<ObjRawValuesResult>>(
                new GetObjRawValuesManyTool(), new GetObjRawValuesManyInput(ids, null, target),
                null, true, true, false, ct);
            // A failed or empty raw-values result leaves the map empty rather than throwing, so
            // objects arrive without raw values.
            if (raw.Success && raw.Value != null)
                foreach (var r in raw.Value)
                    rawById[r.ObjId] = r.Values;
        }
        // Decoding is done by KedgeSchemaAssembler; this class only sources the rows and raw values.
        return KedgeSchemaAssembler.Assemble(things, dats, rels, rawById, schemas);
    }

    /// <summary>
    /// A failed query yields an empty list, so a missing object type does not stop resolution.
    /// </summary>
    private async Task<List<Telbevex.Base.Objects.Obj>> QueryAsync(int objType, ToolDbTarget target, CancellationToken ct)
    {
        // Rows are ordered by "id".
        var res = await _dispatcher.Execute<QueryObjsInput, List<Telbevex.Base.Objects.Obj>>(new QueryObjsTool(),
            new QueryObjsInput(objType, null, "id", false, null, target), null, true, true, false, ct);
        return res.Success && res.Value != null ? res.Value : new List<Telbevex.Base.Objects.Obj>();
    }
}
