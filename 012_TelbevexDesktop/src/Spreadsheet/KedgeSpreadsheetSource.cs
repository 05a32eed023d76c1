/*
 * Turns a list of Kedge object ids into spreadsheet column groups and pivot rows. LoadAsync
 * fetches the objects and keeps only Things. It builds attribute groups per (a, b, c) category
 * from the schema and hierarchy groups per root folder from folder paths. It then fetches raw
 * values only for the requested attribute columns, and emits one row per Thing with one cell per
 * requested attribute or hierarchy column, in the caller's order. Folder paths are cached in
 * _hierarchiesByObj for the life of the instance, so later loads only fetch paths for Things not
 * seen before.
 */
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.PivotData;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Kedge;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.Desktop.Spreadsheet;

/// <summary>
/// Spreadsheet source for the Kedge world. One layer per Thing category, rows per
/// Thing, columns from the engineered schema, plus hierarchy columns per root folder.
/// </summary>
public sealed class KedgeSpreadsheetSource
{
    private readonly KedgeSchema _schema;
    /// <summary>
    /// Holds folder paths per object id. LoadAsync fills it, and BuildHierarchyGroups and
    /// BuildHierarchyCell read it; no shown code removes entries.
    /// </summary>
    private readonly Dictionary<int, IReadOnlyList<KedgeHierarchyPath>> _hierarchiesByObj = new();

    /// <summary>attributes.a value for a similarity attribute (SimAttributesCat).</summary>
    private const int Attrib_a_SimAttribute = 3;

    /// <summary>Depth value of a hierarchy column for the root folder's full top-down
    /// path. Parent-folder columns use depth >= 1.</summary>
    public const int FullPathDepth = 0;

    /// <summary>Maximum number of parent-folder depth columns exported per root folder.
    /// Deeper trees are truncated at this level.</summary>
    public const int MaxHierarchyDepth = 8;

    /// <summary>External (negative) ids for hierarchy columns:
    /// -(HierarchyIdBase + root*16 + depth).</summary>
    private const int HierarchyIdBase = 1000;
    /// <summary>
    /// Sets the spacing between root folders' id ranges: each root gets 16 consecutive ids, so
    /// depths 0..15 of one root never collide with another root's ids.
    /// </summary>
    private const int HierarchyIdDepthSlots = 16;

    public KedgeSpreadsheetSource(KedgeSchema schema)
    {
        // A null schema is replaced by KedgeSchema.Empty, so _schema is never null.
        _schema = schema ?? KedgeSchema.Empty;
    }

    /// <summary>
    /// Kedge layer id for an (a, b, c) category, derived via <see cref="KedgeLayerId.For"/>.
    /// </summary>
    public static int LayerIdFor(int a, int b, int c) => KedgeLayerId.For(a, b, c);

    /// <summary>External id for a data-attribute column:
    /// ColumnId(layer, attId).</summary>
    public static XObj AttributeXObj(int a, int b, int c, int attId, string label, string group) =>
        new()
        {
            id = KedgeLayerId.ColumnId(LayerIdFor(a, b, c), attId),
            B = QueryColumn.Special_Kedge_Attribute_id,
            C = attId,
            D = label,
            E = LayerIdFor(a, b, c),
            OtherString = group ?? string.Empty
        };

    /// <summary>True when <paramref name="qab"/> is a data-attribute column (XObj-based,
    /// B == QueryColumn.Special_Kedge_Attribute_id).</summary>
    public static bool IsAttributeColumn(QueryAttributeBase qab) =>
        qab is QueryAttributeXObj xo && xo.xo.B == QueryColumn.Special_Kedge_Attribute_id;

    /// <summary>External (negative) id for a hierarchy column: columns are per
    /// (root folder, depth) — depth 0 = full path, depth k = parent folder at depth k.</summary>
    public static XObj HierarchyXObj(int rootFolderId, string rootName, int depth)
    {
        // For example, root 5 at depth 2 gives the id -(1000 + 80 + 2) = -1082. The root limit
        // keeps the largest id in range: 134217664 * 16 + 1000 + 15 = 2147483639, just under
        // Int32.MaxValue.
        if (depth < 0 || depth >= HierarchyIdDepthSlots)
            throw new ArgumentOutOfRangeException(nameof(depth), depth, $"hierarchy depth must be 0..{HierarchyIdDepthSlots-1}");
        if (rootFolderId <= 0 || rootFolderId > 134217664) // must fit 16 depth slots in Int32
            throw new ArgumentOutOfRangeException(nameof(rootFolderId), rootFolderId, "root folder id out of range");
        return new XObj
        {
            id = -(HierarchyIdBase + (rootFolderId * HierarchyIdDepthSlots) + depth),
            B = QueryColumn.Special_Kedge_Hierarchy_id,
            C = depth,
            D = depth == 0 ? rootName : $"{rootName} - Level {depth}",
            E = rootFolderId
        };
    }

    /// <summary>
    /// Filter used by LoadAsync: only attribute and hierarchy columns produce cells. Any other
    /// column in the caller's list is dropped, so cell order follows the remaining columns.
    /// </summary>
    private static bool IsDataColumn(QueryAttributeXObj q) =>
        q.xo.B == QueryColumn.Special_Kedge_Attribute_id || q.xo.B == QueryColumn.Special_Kedge_Hierarchy_id;

    public async Task<(List<WorldAttributeRow> Groups, PivotEs Data)> LoadAsync(
        IReadOnlyList<int> xoIds,
        IReadOnlyList<QueryAttributeBase> orderedExternalColumns,
        CancellationToken ct = default)
    {
        var groups = new List<WorldAttributeRow>();
        var data = new PivotEs();

        // Non-positive and repeated ids are dropped before any tool call. With no ids left, or no
        // pipeWorld, the result is two empty collections.
        var ids = (xoIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToList();
        if (ids.Count == 0 || GeneralContext.pipeWorld == null)
            return (groups, data);

        var batch = await GeneralContext.Tools.Execute(
            new BatchObjTool(), new BatchObjInput(ids, ToolDbTarget.Kedge),
            ct: ct);
        // A failed batch fetch yields empty results. By contrast, a failed hierarchy or raw-value
        // fetch below only leaves those cells blank.
        if (!batch.Success || batch.Value == null)
            return (groups, data);

        // Only objects whose A marks them as Things are kept, and groups and rows are built from
        // this list. The raw-value fetch below still passes all ids.
        var things = batch.Value.Where(o => KedgeAnchors.IsThing((int)o.A)).ToList();
        groups.AddRange(BuildGroups(things));

        // Only Things without a cached path list are queried. A Thing the tool returns nothing for
        // stays uncached and is asked for again on the next load.
        var unresolved = things.Select(o => o.id).Where(id => !_hierarchiesByObj.ContainsKey(id)).ToList();
        if (unresolved.Count > 0)
        {
            var hier = await GeneralContext.Tools.Execute(
                new ThingHierarchiesManyTool(),
                new ThingHierarchiesManyInput(unresolved, ToolDbTarget.Kedge, 12),
                ct: ct);
            if (hier.Success)
                foreach (var r in hier.Value ?? new List<ThingHierarchiesResult>())
                    _hierarchiesByObj[r.ObjId] = r.Paths;
        }
        groups.AddRange(BuildHierarchyGroups(things));

        var attColumns = (orderedExternalColumns ?? Array.Empty<QueryAttributeBase>())
            .OfType<QueryAttributeXObj>()
            .Where(IsDataColumn)
            .ToList();
        var valuesByObj = new Dictionary<int, Dictionary<int, RawAttValue>>();
        // Raw values are fetched only when at least one attribute column is requested, since
        // hierarchy columns need none. Results are indexed by object id, then attribute id, for
        // lookup in BuildRow.
        if (attColumns.Any(IsAttributeColumn))
        {
            var attIds = attColumns.Where(IsAttributeColumn).Select(q => q.xo.C).Distinct().ToList();
            var raw = await GeneralContext.Tools.Execute(
                new GetObjRawValuesManyTool(),
                new GetObjRawValuesManyInput(ids, attIds, ToolDbTarget.Kedge),
                ct: ct);
            if (raw.Success)
                foreach (var r in raw.Value ?? new List<ObjRawValuesResult>())
                {
                    var dict = new Dictionary<int, RawAttValue>();
                    foreach (var v in r.Values) dict[v.AttId] = v;
                    valuesByObj[r.ObjId] = dict;
                }
        }

        foreach (var thing in things)
            data.Add(BuildRow(thing, attColumns, valuesByObj));

        return (groups, data);
    }

    private IEnumerable<WorldAttributeRow> BuildGroups(IReadOnlyList<Obj> things)
    {
        // Distinct (a, b, c) categories are sorted by a, then b, then c, so group order does not
        // depend on object order.
        var layers = things.Select(o => (a: (int)o.A, b: o.B, c: o.C)).Distinct()
            .OrderBy(k => k.a).ThenBy(k => k.b).ThenBy(k => k.c);
        foreach (var (a, b, c) in layers)
        {
            var rt = KedgeSchemaLookups.FindThing(_schema, a, b, c);
            // A category missing from the schema, or one with no attributes, produces no group,
            // but its Things still get rows.
            if (rt == null || rt.Atts.Count == 0) continue;

            // The group element uses the layer id as both its id and E. That is the same value
            // AttributeXObj puts in E, which BuildRow compares against each Thing's layer.
            var elem = new XObj { id = LayerIdFor(a, b, c), B = QueryColumn.Special_Kedge_Attribute_id, C = 0, D = rt.TypeId, E = LayerIdFor(a, b, c) };
            var cols = rt.Atts
                .OrderBy(a => a.Order).ThenBy(a => a.Id)
                .Select(at => AttributeXObj(a, b, c, at.Id, at.AttId, at.Group))
                .ToList();

            yield return new WorldAttributeRow(rt.TypeId, elem, cols);
        }
    }

    /// <summary>One hierarchy column group per root folder, taken from the longest path
    /// under that root: depth 0 = full root-to-Thing path, depth k = the parent folder
    /// at that level.</summary>
    private IEnumerable<WorldAttributeRow> BuildHierarchyGroups(IReadOnlyList<Obj> things)
    {
        // Per root folder, the path with the most segments among these Things decides how many
        // depth columns the group gets, so shorter paths under that root also fit, up to the
        // MaxHierarchyDepth cap.
        var firstPaths = things
            .SelectMany(o => _hierarchiesByObj.TryGetValue(o.id, out var paths) ? paths : Array.Empty<KedgeHierarchyPath>())
            .GroupBy(p => p.RootFolderId)
            .Select(g => g.OrderByDescending(p => p.Segments.Count).First());

        foreach (var p in KedgeProjection.OrderHierarchies(firstPaths))
        {
            var field = new XObj { id = p.RootFolderId, B = QueryColumn.Special_Kedge_Hierarchy_id, D = p.RootFolderName, E = p.RootFolderId };
            var cols = new List<XObj> { HierarchyXObj(p.RootFolderId, p.RootFolderName, FullPathDepth) };
            // For example, a longest path of 3 segments gives columns for depths 0, 1, 2 and 3,
            // while a path of 12 segments stops at depth 8.
            for (var k = 1; k <= Math.Min(p.Segments.Count, MaxHierarchyDepth); k++)
                cols.Add(HierarchyXObj(p.RootFolderId, p.RootFolderName, k));
            yield return new WorldAttributeRow(p.RootFolderName, field, cols);
        }
    }

    private PivotED BuildHierarchyCell(Obj o, XObj col)
    {
        // Picks this Thing's first path under the column's root folder (E). A Thing with no path
        // there gets a null value.
        var path = _hierarchiesByObj.TryGetValue(o.id, out var paths)
            ? paths.FirstOrDefault(p => p.RootFolderId == col.E)
            : null;
        string? value = null;
        if (path != null)
        {
            // Depth 0 joins all segment names, or shows "(top level)" when there are none; depth k
            // takes segment k-1. For example, segments Plant and Line A give "Plant › Line A" at
            // depth 0, "Line A" at depth 2 and null at depth 3.
            value = col.C == FullPathDepth
                ? path.Segments.Count == 0 ? "(top level)" : string.Join(" › ", path.Segments.Select(s => s.Name))
                : path.Segments.Count >= col.C ? path.Segments[col.C - 1].Name : null;
        }
        // attribute_id is 1 for a filled hierarchy cell and 0 for an empty one, and depth holds
        // the column depth as text.
        return new PivotED
        {
            EObj_id = o.id,
            attribute_id = value != null ? 1 : 0,
            depth = col.C.ToString(),
            category = Attrib_a_SimAttribute,
            v = value ?? string.Empty,
            attribDataType = 1
        };
    }

    private PivotE BuildRow(Obj o, IReadOnlyList<QueryAttributeXObj> attColumns,
                            IReadOnlyDictionary<int, Dictionary<int, RawAttValue>> valuesByObj)
    {
        // This layer id of the Thing's category is matched against each attribute column's E
        // below, to decide whether the column applies to this Thing.
        var layer = LayerIdFor((int)o.A, o.B, o.C);
        var rt = KedgeSchemaLookups.FindThing(_schema, (int)o.A, o.B, o.C);

        var row = new PivotE
        {
            EObj_id = o.id,
            Layer_id = layer,
            a = (int)o.A, b = o.B, c = o.C,
            d = o.D ?? string.Empty
        };

        valuesByObj.TryGetValue(o.id, out var vals);
        foreach (var qab in attColumns)
        {
            // Every kept column adds exactly one cell, so row.data stays aligned with attColumns.
            if (qab.xo.B == QueryColumn.Special_Kedge_Hierarchy_id)
            {
                row.data.Add(BuildHierarchyCell(o, qab.xo));
                continue;
            }

            if (qab.xo.E != layer) // other category -> blank
            {
                row.data.Add(new PivotED
                {
                    EObj_id = o.id,
                    attribute_id = 0,
                    depth = string.Empty,
                    category = Attrib_a_SimAttribute,
                    v = string.Empty
                });
                continue;
            }

            var attId = qab.xo.C;
            var at = rt == null ? null : KedgeSchemaLookups.FindAtt(rt, attId);
            var dt = at?.DataType ?? DataAtt.DataTypes.String; // unknown schema: strings only (lossless)
            RawAttValue? result = null;
            // A Thing with no fetched values, or no value for this attribute, gets a null result,
            // which NormaliseValue turns into an empty string.
            vals?.TryGetValue(attId, out result);
            row.data.Add(new PivotED
            {
                EObj_id = o.id,
                attribute_id = attId,
                depth = string.Empty,
                category = Attrib_a_SimAttribute,
                v = NormaliseValue(result?.Value, dt),
                attribDataType = (int)dt
            });
        }

        return row;
    }

    /// <summary>Normalise a raw attribute value for spreadsheet export/import. Boolean
    /// attributes are canonicalised to 0 or 1: "1" for "1", "-1", "true" or "yes"
    /// (case-insensitive), "0" otherwise. All other types pass through unchanged.</summary>
    private static string NormaliseValue(string? value, DataAtt.DataTypes dataType)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        if (dataType != DataAtt.DataTypes.Boolean) return value;

        // For example, " Yes " trims to "Yes" and gives "1", while "2" or "no" give "0".
        var t = value.Trim();
        return t == "1" || t == "-1"
               || string.Equals(t, "true", StringComparison.OrdinalIgnoreCase)
               || string.Equals(t, "yes", StringComparison.OrdinalIgnoreCase)
               ? "1"
               : "0";
    }
}
