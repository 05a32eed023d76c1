/*
 * Builds a KedgeSchema from raw thing-type, Dat and relationship objects plus their attribute
 * values, which are looked up by object id. Dats are first flattened into (owner type, owner id,
 * resolved attribute) entries. Then each thing type is decoded, matched against those owners and
 * given its sorted attributes, while relationship types are decoded on their own. The label and
 * version come from the lowest-id schema object when one is supplied, and otherwise from fixed
 * defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Kedge;

// =====================================================================================
//  THE ASSEMBLER
//
//  Turns the raw working sets into the resolved schema object.
// =====================================================================================
public static class KedgeSchemaAssembler
{
    /// <summary>
    /// rawById may lack an id, and that object then resolves with all its optional fields empty.
    /// schemaObjs may be null or empty.
    /// </summary>
    public static KedgeSchema Assemble(
        IReadOnlyList<Obj> thingObjs,
        IReadOnlyList<Obj> datObjs,
        IReadOnlyList<Obj> relObjs,
        IReadOnlyDictionary<int, IReadOnlyList<RawAttValue>> rawById,
        IReadOnlyList<Obj> schemaObjs = null)
    {
        // ---- Bucket every Dat by its owner (B, C) --------------------------------------
        var attsByOwner = new List<(int O, int OId, ResolvedDataAtt D)>(datObjs.Count);
        foreach (var d in datObjs)
        {
            // A Dat with no attribute rows still produces an entry, with data type 0, not
            // required, order 0, and no group, description or pick list.
            IReadOnlyList<RawAttValue> rows = rawById.TryGetValue(d.id, out var ourRows) ? ourRows : System.Array.Empty<RawAttValue>();
            attsByOwner.Add((d.B, d.C, new ResolvedDataAtt(
                d.E,
                d.D ?? string.Empty,
                (DataAtt.DataTypes)Int(rows, KedgeSchemaCatalog.DatDataType),
                Bool(rows, KedgeSchemaCatalog.DatRequired),
                Int (rows, KedgeSchemaCatalog.DatDisplayOrder),
                Bool(rows, KedgeSchemaCatalog.DatIsFilePath),
                Bool(rows, KedgeSchemaCatalog.DatIsSummary),
                Str (rows, KedgeSchemaCatalog.DatGroup),
                Str (rows, KedgeSchemaCatalog.DatDescription),
                Str (rows, KedgeSchemaCatalog.DatPickListValues))));
        }

        // ---- THING TYPES ---------------------------------------------------------------
        var thingTypes = thingObjs.Select(o => {
            IReadOnlyList<RawAttValue> rows = rawById.TryGetValue(o.id, out var r) ? r : System.Array.Empty<RawAttValue>();

            // Decode the row's own encoding into canonical (B, C, E).
            var (bClass, bId, eSubType) = KedgeSchemaCatalog.DecodeThing(o.B, o.C, o.E);

            // Provisional shell, used for the owner match.
            var shell = new ResolvedThingType(
                o.D ?? string.Empty, bClass, bId, eSubType,
                Str(rows, KedgeSchemaCatalog.ObjDescription),
                Str(rows, KedgeSchemaCatalog.ObjIcon),
                IntArray(Str(rows, KedgeSchemaCatalog.ObjSummaryAttIds)),
                System.Array.Empty<ResolvedDataAtt>(),
                KedgeTypeRole.Normalise(Str(rows, KedgeSchemaCatalog.ObjRole)));

            // Dats whose owner matches this type, in display order.
            var myAtts = attsByOwner
                .Where(x => KedgeSchemaCatalog.AttOwnerMatches(shell, x.O, x.OId))
                .Select(x => x.D)
                .OrderBy(x => x.Order)
                .ToList();

            // ResolvedThingType is a record, so this copies the shell with only Atts replaced.
            // OrderBy is stable, so Dats with equal display order keep their input order.
            // AttOwnerMatches accepts row C = 0 for domain owner types, so one Dat can be attached
            // to several thing types.
            return shell with { Atts = myAtts };
        }).ToList();

        // ---- REL TYPES -----------------------------------------------------------------
        var relTypes = relObjs.Select(o => {
            IReadOnlyList<RawAttValue> rows = rawById.TryGetValue(o.id, out var r) ? r : System.Array.Empty<RawAttValue>();

            // Decode the row's own encoding into canonical (TypeA, TypeB, TypeC).
            var (rA, rB, rC) = KedgeSchemaCatalog.DecodeRel(o.B, o.C, o.E);

            // Parent and child type ids are kept as raw strings and are not parsed.
            return new ResolvedRelType(
                o.D ?? string.Empty,
                rA, rB, rC,
                Str(rows, KedgeSchemaCatalog.RelParentTypeId),
                Str(rows, KedgeSchemaCatalog.RelChildTypeId),
                Str(rows, KedgeSchemaCatalog.RelOutboundLabel),
                Str(rows, KedgeSchemaCatalog.RelInboundLabel),
                Str(rows, KedgeSchemaCatalog.RelIcon),
                Str(rows, KedgeSchemaCatalog.RelDescription));
        }).ToList();

        // ---- SCHEMA IDENTITY -----------------------------------------------------------
        Obj pick = schemaObjs != null && schemaObjs.Count > 0
            ? schemaObjs.OrderBy(o => o.id).First()   // deterministic; lowest id wins
            : null;

        // These equal KedgeSchemaCatalog.UnnamedSchema and UnnamedSchemaVersion, and they stand
        // when no schema object is given.
        var label = "(resolved)";
        var version = 1;
        if (pick != null)
        {
            IReadOnlyList<RawAttValue> rows = rawById.TryGetValue(pick.id, out var r) ? r : System.Array.Empty<RawAttValue>();
            var name = pick.D;
            if (!string.IsNullOrEmpty(name)) label = name;
            var v = Int(rows, KedgeSchemaCatalog.SchemaVersion);
            // A missing, non-numeric, zero or negative version keeps 1. For example, "3" gives 3,
            // and "-2" gives 1.
            if (v > 0) version = v;
        }

        return new KedgeSchema(label, version, thingTypes, relTypes);
    }

    // ---- small helpers ---------------------------------------------------------------
    private static string Str(IReadOnlyList<RawAttValue> rows, int attId)
        => rows.FirstOrDefault(r => r.AttId == attId)?.Value is string s && s.Length > 0 ? s : null;

    /// <summary>
    /// Because this parses Str's result, an absent, empty or non-numeric value gives 0.
    /// </summary>
    private static int Int(IReadOnlyList<RawAttValue> rows, int attId)
        => int.TryParse(Str(rows, attId), out var n) ? n : 0;       // absent -> 0

    private static bool Bool(IReadOnlyList<RawAttValue> rows, int attId)
    {
        var s = Str(rows, attId);
        // Only these three spellings are true, so "TRUE", "yes" or an absent value give false.
        return s == "1" || s == "true" || s == "True";
    }

    /// <summary>
    /// Parses a JSON int array such as "[3,7]". Blank input, malformed JSON or the literal null all
    /// yield an empty array instead of throwing.
    /// </summary>
    private static IReadOnlyList<int> IntArray(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return System.Array.Empty<int>();
        try { return System.Text.Json.JsonSerializer.Deserialize<int[]>(json) ?? (IReadOnlyList<int>)System.Array.Empty<int>(); }
        catch { return System.Array.Empty<int>(); }
    }
}
