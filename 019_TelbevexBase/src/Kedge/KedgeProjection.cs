using Telbevex.Base.Objects;

namespace Telbevex.Base.Kedge;

/// <summary>
/// Shared building blocks every Kedge graph surface uses to turn raw
/// <c>objects</c>/<c>rels</c> rows into NEUTRAL, DB-free display data:
/// human-readable <b>type labels</b> resolved through the schema, <b>display
/// attribute</b> projection (att id humanised, <c>dt</c> kind code → name), and
/// relation <b>edge</b> projection with the traversal direction made explicit.
/// </summary>
public static class KedgeProjection
{
    /// <summary>
    /// The att id that holds a body's blob manifest JSON rather than display text;
    /// <see cref="SplitManifest"/> turns it into a structured file list.
    /// </summary>
    public const string BlobManifestAttId = "blob-manifest";

    // --- Type labels ---------------------------------------------------------

    /// <summary>
    /// Human-readable type name for an object. A folder → <c>"Folder"</c>; a type the
    /// schema knows → its <c>TypeId</c>; anything unresolvable → its coordinate.
    /// </summary>
    public static string TypeLabel(Obj? o, KedgeSchema schema)
    {
        if (o == null)
        {
            return "missing";
        }

        if (o.A == ObjTypes.Folder)
        {
            return "Folder";
        }

        return KedgeSchemaLookups.FindThing(schema, (int)o.A, o.B, o.C)?.TypeId ?? Coordinate(o);
    }

    /// <summary>
    /// The coordinate fallback for a type that did NOT resolve through the loaded
    /// schema: <c>(A,B,C)</c> for a domain-range <c>A</c>, otherwise just <c>(B,C)</c>.
    /// </summary>
    private static string Coordinate(Obj o) =>
        KedgeAnchors.IsDomainObjType((int)o.A) ? $"({(int)o.A},{o.B},{o.C})" : $"({o.B},{o.C})";

    /// <summary>
    /// Best-effort icon kind name for an object (pills/chips stay platform-neutral —
    /// the consuming app maps this string to a real icon): Folder → <c>"FolderOutline"</c>,
    /// a schema icon when declared, else a neutral document glyph.
    /// </summary>
    public static string IconKindName(Obj? o, KedgeSchema schema)
    {
        if (o == null)
        {
            return "AlertCircleOutline";
        }

        if (o.A == ObjTypes.Folder)
        {
            return "FolderOutline";
        }

        var thing = KedgeSchemaLookups.FindThing(schema, (int)o.A, o.B, o.C);

        return string.IsNullOrWhiteSpace(thing?.Icon) ? "FileDocumentOutline" : thing!.Icon!;
    }

    // --- Display attributes --------------------------------------------------

    /// <summary>
    /// Projects raw att rows onto display-ready <see cref="KedgeAttDisplay"/>s. A
    /// declared att is rendered against the resolved <see cref="ResolvedThingType"/> /
    /// <see cref="ResolvedDataAtt"/> (friendly label, kind name, file flag, summary
    /// flag); an UNDECLARED att keeps an <c>att {AttId}</c> label and the
    /// <see cref="DataKindName"/> readability. Sorted by schema Order (undeclared atts
    /// after the declared ones, by id), then label.
    /// </summary>
    public static List<KedgeAttDisplay> ProjectAtts(IReadOnlyList<RawAttValue> raw, ResolvedThingType? type)
    {
        // The capacity guess tolerates a null list; a null input then yields an empty list rather
        // than throwing.
        var shown = new List<KedgeAttDisplay>(raw?.Count ?? 0);
        foreach (var r in raw ?? [])
        {
            // Without a resolved type every att takes the undeclared path, even one the schema
            // would know.
            var att = type != null ? KedgeSchemaLookups.FindAtt(type, r.AttId) : null;
            if (att != null)
            {
                shown.Add(new KedgeAttDisplay(
                    Label: HumanizeAttId(att.AttId),
                    Value: FormatValue(r.Value, att.DataType.ToString()),
                    Type: att.DataType.ToString(),
                    IsFilePath: att.IsFilePath,
                    IsSummary: att.IsSummary,
                    Group: att.Group,
                    Order: att.Order,
                    SchemaAttId: att.AttId,
                    RawValue: r.Value,
                    PickListValues: att.PickListValues));
            }
            else
            {
                // Undeclared — keep the human DataType name + "att {id}" fallback.
                shown.Add(new KedgeAttDisplay(
                    Label: $"att {r.AttId}",
                    Value: FormatValue(r.Value, DataKindName(r.DataType)),
                    Type: DataKindName(r.DataType),
                    IsFilePath: false,
                    IsSummary: false,
                    Group: null,
                    Order: int.MaxValue - 1000 + r.AttId,
                    RawValue: r.Value));
            }
        }

        // Ties on Order fall back to a case-insensitive label sort, so equal-order atts keep a
        // stable, readable sequence.
        return shown.OrderBy(a => a.Order).ThenBy(a => a.Label, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>Cosmetic only (<c>content → Content</c>) — strips separators, capitalises word starts; never the join key.</summary>
    public static string HumanizeAttId(string attId)
    {
        if (string.IsNullOrWhiteSpace(attId))
        {
            return attId ?? string.Empty;
        }

        var parts = attId.Split(['-', '_'], StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < parts.Length; i++)
        {
            // RemoveEmptyEntries guarantees each part has at least one char, so indexing [0] is in
            // range; "blob-manifest" becomes "Blob Manifest".
            if (char.IsLower(parts[i][0]))
            {
                parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i][1..];
            }
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Render-time formatting for an att's TEXT value only; the stored value is
    /// never mutated here.
    /// </summary>
    internal static string FormatValue(string value, string type)
    {
        // A Date att's value is a .NET Ticks integer; it is shown as an invariant
        // "d MMM yyyy" date. Ticks of 0 (never set) and anything that is not a
        // plain tick count pass through untouched, as does every other kind.
        if (!string.Equals(type, "Date", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        // NumberStyles.None rejects signs, spaces and separators, so only a bare digit string is
        // treated as ticks; zero fails the lower bound and passes through as text.
        if (long.TryParse(value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var ticks)
            && ticks > DateTime.MinValue.Ticks && ticks < DateTime.MaxValue.Ticks)
        {
            // The date is labelled UTC with no conversion; the invariant culture keeps month names
            // the same on every machine, e.g. "3 Mar 2024".
            return new DateTime(ticks, DateTimeKind.Utc).ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
    }

    /// <summary>
    /// Single source of truth for the data type code → readable name mapping.
    /// </summary>
    public static string DataKindName(int dt) =>
        dt > 0 && Enum.IsDefined(typeof(Objects.DataAtt.DataTypes), dt)
            ? ((Objects.DataAtt.DataTypes)dt).ToString()
            // Never a bare number for an unknown kind.
            : $"dt:{dt}";

    // --- Relation edges ------------------------------------------------------

    /// <summary>
    /// Projects outbound edges (the neighbour is the rel's child) followed by inbound
    /// ones (the neighbour is the rel's parent) onto <see cref="KedgeEdge"/>s, each
    /// carrying its group header, the neighbour's id, label, type label and icon.
    /// </summary>
    public static List<KedgeEdge> ProjectEdges(
        IReadOnlyList<Telbevex.Base.Rel.Rel> outbound,
        IReadOnlyList<Telbevex.Base.Rel.Rel> inbound,
        IReadOnlyDictionary<int, Obj> neighbours,
        KedgeSchema schema)
    {
        var edges = new List<KedgeEdge>();
        edges.AddRange(Map(outbound, outboundDir: true, neighbours, schema)); // me → child
        edges.AddRange(Map(inbound, outboundDir: false, neighbours, schema)); // parent → me
        return edges;
    }

    private static IEnumerable<KedgeEdge> Map(
        IReadOnlyList<Telbevex.Base.Rel.Rel> rels,
        bool outboundDir,
        IReadOnlyDictionary<int, Obj> neighbours,
        KedgeSchema schema)
    {
        foreach (var r in rels ?? [])
        {
            var nid = outboundDir ? r.idC : r.idP;
            // A neighbour absent from the dictionary leaves other null; the edge still renders
            // with a "#id" label and the "missing" type and alert icon.
            neighbours.TryGetValue(nid, out var other);
            var rtA = (int)r.rtA;

            // The plain (1,0,0) rel type is the modelling containment link.
            var isModelling = rtA == 1 && r.rtB == 0 && r.rtC == 0;
            var rt = KedgeSchemaLookups.FindRel(schema, rtA, r.rtB, r.rtC);
            // Same coordinate rule as for objects: the A axis is shown only for a domain-range rel
            // type.
            var rtLabel = KedgeAnchors.IsDomainRelType(rtA) ? $"({rtA},{r.rtB},{r.rtC})" : $"({r.rtB},{r.rtC})";

            // Modelling rel types narrate via their fixed role verbs; everything else
            // uses the schema's direction-aware label, then its type id, then a fallback.
            string? group = ModellingLabel(rtA, outboundDir);
            if (group == null)
            {
                if (!outboundDir)
                {
                    // The schema's direction-aware label wins, then the type id; the generic
                    // containment text applies only to the plain (1,0,0) type.
                    group = rt?.InboundLabel ?? rt?.TypeId ?? (isModelling ? "Contained by" : rtLabel);
                }
                else
                {
                    group = rt?.OutboundLabel ?? rt?.TypeId ?? (isModelling ? "Contains" : rtLabel);
                }
            }

            yield return new KedgeEdge(
                group,
                nid,
                string.IsNullOrEmpty(other?.D) ? $"#{nid}" : other!.D!,
                TypeLabel(other, schema),
                IconKindName(other, schema),
                other?.B ?? 0,
                other?.C ?? 0,
                outboundDir,
                isModelling);
        }
    }

    /// <summary>The modelling group headers, each with its direction-specific twin
    /// (<c>"Members"</c>/<c>"Member of"</c> · <c>"Flows to"</c>/<c>"Fed by"</c> ·
    /// <c>"Performs"</c>/<c>"Performed by"</c>); <c>null</c> leaves the schema-driven
    /// labels.</summary>
    public static string? ModellingLabel(int rtA, bool outbound) => rtA switch
    {
        802 => outbound ? "Members" : "Member of",
        803 => outbound ? "Flows to" : "Fed by",
        804 => outbound ? "Performs" : "Performed by",
        _ => null,
    };

    // --- Blob manifest -------------------------------------------------------

    /// <summary>
    /// Splits projected atts into the structured manifest file list (derived files
    /// left out) and the plain attributes that still read as ordinary key:value rows.
    /// </summary>
    public static System.ValueTuple<List<KedgeBlobFileDisplay>, List<KedgeAttDisplay>> SplitManifest(
        IReadOnlyList<KedgeAttDisplay>? atts)
    {
        atts ??= [];
        var manifest = FindBlobManifest(atts);
        // Derived files are dropped here only; the parser itself returns them.
        var files = ParseBlobManifest(manifest?.Value).Where(f => !f.IsDerived).ToList();
        // Reference equality removes exactly the one manifest row found, leaving any other att
        // with an equal value in place.
        var shown = manifest == null ? atts.ToList() : atts.Where(a => !ReferenceEquals(a, manifest)).ToList();
        return (files, shown);
    }

    /// <summary>
    /// The <see cref="BlobManifestAttId">blob-manifest</see> att projection, or
    /// <c>null</c> when the body carries none.
    /// </summary>
    public static KedgeAttDisplay? FindBlobManifest(IReadOnlyList<KedgeAttDisplay> atts) =>
        atts?.FirstOrDefault(a => string.Equals(a.SchemaAttId, BlobManifestAttId, StringComparison.OrdinalIgnoreCase)
            || string.Equals(a.Label, "Blob Manifest", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Groups <see cref="KedgeEdge"/>s by their group header into
    /// <see cref="KedgeEdgeGroup"/>s, first-seen order preserved.
    /// </summary>
    public static List<KedgeEdgeGroup> GroupEdges(IEnumerable<KedgeEdge> edges) =>
        [.. (edges ?? []).GroupBy(e => e.GroupHeader).Select(g => new KedgeEdgeGroup(g.Key, [.. g]))];

    // --- Attribute grouping --------------------------------------------------

    private static readonly string[] LeadingHierarchyRoots = ["Locations", "Types"];

    /// <summary>The default <see cref="KedgeAttSection"/> title for a schema-ungrouped att.</summary>
    public const string DefaultAttGroup = "Data";

    /// <summary>The heading for the selected object's own (depth-0) files and for files that carry no source name.</summary>
    public const string OwnFilesGroupHeader = "This object";

    /// <summary>
    /// Orders hierarchy paths: the leading roots (<see cref="LeadingHierarchyRoots"/> —
    /// Locations, then Types) first; any other root follows alphabetically, with
    /// <see cref="KedgeHierarchyPath.RootFolderId"/> breaking exact-name ties so the
    /// order is stable across loads.
    /// </summary>
    public static List<KedgeHierarchyPath> OrderHierarchies(IEnumerable<KedgeHierarchyPath> paths) =>
        (paths ?? [])
            .OrderBy(p =>
            {
                var idx = Array.FindIndex(LeadingHierarchyRoots, r => string.Equals(r, p.RootFolderName, StringComparison.OrdinalIgnoreCase));
                // Roots not in the leading list share one rank after all leading roots and are
                // then ordered by name.
                return idx >= 0 ? idx : LeadingHierarchyRoots.Length;
            })
            .ThenBy(p => p.RootFolderName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => p.RootFolderId)
            .ToList();

    /// <summary>
    /// The header summary one-liner built from the <c>IsSummary</c> atts'
    /// <em>displayed</em> text; <c>null</c> when there is none.
    /// </summary>
    public static string? SummaryLine(IReadOnlyList<KedgeAttDisplay> atts)
    {
        // Only displayed text is joined, so a Date att contributes its formatted date, not its
        // tick count.
        var parts = atts.Where(a => a.IsSummary && !string.IsNullOrWhiteSpace(a.Value)).Select(a => a.Value);
        var line = string.Join("  ·  ", parts);
        return string.IsNullOrWhiteSpace(line) ? null : line;
    }

    /// <summary>
    /// The header one-liner: the summary line, unless it merely restates the
    /// object's own name.
    /// </summary>
    public static string? HeaderSummaryLine(IReadOnlyList<KedgeAttDisplay> atts, string? name)
    {
        var line = SummaryLine(atts);
        // An exact, case-sensitive match with the name suppresses the line; a single summary att
        // equal to the name thus shows nothing.
        return line != null && !string.Equals(line, name, StringComparison.Ordinal) ? line : null;
    }

    /// <summary>
    /// Groups atts by their declared display group, first-seen order preserved and
    /// each group's atts in input order; schema-ungrouped atts land in
    /// <see cref="DefaultAttGroup"/>.
    /// </summary>
    public static List<KedgeAttSection> GroupAtts(IEnumerable<KedgeAttDisplay> atts) =>
        [.. (atts ?? [])
            .GroupBy(a => string.IsNullOrWhiteSpace(a.Group) ? DefaultAttGroup : a.Group!)
            .Select(g => new KedgeAttSection(g.Key, [.. g]))];

    // --- Blob-manifest file display ------------------------------------------

    /// <summary>
    /// Parses a body's blob-manifest att JSON into display-ready file rows. The value
    /// is a JSON ARRAY of <c>{"f":name,"b":blobObjDr,"o":blobFileObjId,"s":sizeBytes}</c>
    /// entries; an entry without a name or without a positive <c>o</c> is skipped.
    /// Back-slashes in names become forward slashes. An empty/absent value or
    /// unparseable JSON yields an empty list.
    /// </summary>
    public static List<KedgeBlobFileDisplay> ParseBlobManifest(string? manifestJson)
    {
        var files = new List<KedgeBlobFileDisplay>();
        if (string.IsNullOrWhiteSpace(manifestJson)) return files;
        try
        {
            // The using disposes the pooled document buffers even when an early return leaves the
            // loop.
            using var doc = System.Text.Json.JsonDocument.Parse(manifestJson);
            var root = doc.RootElement;
            if (root.ValueKind != System.Text.Json.JsonValueKind.Array) return files;

            foreach (var e in root.EnumerateArray())
            {
                if (e.ValueKind != System.Text.Json.JsonValueKind.Object) continue;

                var name = e.TryGetProperty("f", out var fEl) && fEl.ValueKind == System.Text.Json.JsonValueKind.String
                    ? fEl.GetString() : null;
                var blobDr = e.TryGetProperty("b", out var bEl) && bEl.ValueKind == System.Text.Json.JsonValueKind.Number
                    ? bEl.GetInt32() : 0;
                var blobFileObjId = e.TryGetProperty("o", out var oEl) && oEl.ValueKind == System.Text.Json.JsonValueKind.Number
                    ? oEl.GetInt32() : 0;
                var size = e.TryGetProperty("s", out var sEl) && sEl.ValueKind == System.Text.Json.JsonValueKind.Number
                    ? sEl.GetInt64() : 0L;

                // Without a positive o an entry cannot address its file object, so it is left out
                // rather than shown unopenable.
                if (string.IsNullOrEmpty(name) || blobFileObjId <= 0)
                {
                    continue;
                }

                var hasFolder = name.Contains('/') || name.Contains('\\');
                var path = hasFolder ? name.Replace('\\', '/') : name;
                // The extension comes from the raw name; "docs\\a.PDF" yields kind "PDF" and path
                // "docs/a.PDF".
                var kind = System.IO.Path.GetExtension(name).TrimStart('.');
                // Parsed rows are the body's own: empty source name and depth 0 until a caller
                // sets them.
                files.Add(new KedgeBlobFileDisplay(path, kind, size, blobFileObjId, blobDr, hasFolder, "", 0, 0));
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // Not valid JSON after all — yields no files.
        }
        return files;
    }

    /// <summary>
    /// Builds the manifest JSON for SAVE: one <c>{"f","b","o","s"}</c> entry per input
    /// entry, in input order.
    /// </summary>
    public static string WriteBlobManifest(IEnumerable<KedgeBlobManifestEntry> entries)
    {
        return System.Text.Json.JsonSerializer.Serialize((entries ?? [])
            .Select(e => new { f = e.FileName, b = e.BlobRowId, o = e.BlobFileObjId, s = e.SizeBytes })
            .ToList());
    }

    /// <summary>
    /// Merges a body's own manifest rows with inherited ones: files are unique by
    /// their <c>o:</c> id, a row without one falls back to its <c>f:</c> name key.
    /// On collision the row with the smallest <see cref="KedgeBlobFileDisplay.SourceDepth"/>
    /// wins. The result is sorted by depth, then file name.
    /// </summary>
    public static List<KedgeBlobFileDisplay> MergeInheritedFiles(IEnumerable<KedgeBlobFileDisplay> files)
    {
        return (files ?? [])
            .OrderBy(f => f.SourceDepth)
            .GroupBy(f => f.BlobFileObjId > 0 ? $"o:{f.BlobFileObjId}" : "f:" + f.FileName)
            .Select(g => g.First())
            .OrderBy(f => f.SourceDepth)
            .ThenBy(f => f.FileName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Groups merged manifest files into <see cref="KedgeFileGroup"/>s: one group per
    /// distinct (<see cref="KedgeBlobFileDisplay.SourceDepth"/>, title) — depth-0 rows
    /// title as <see cref="OwnFilesGroupHeader"/>, a source's rows by its name —
    /// ordered by depth, then title. Row order within a group is the input order.
    /// </summary>
    public static List<KedgeFileGroup> GroupFilesBySource(IEnumerable<KedgeBlobFileDisplay> files) =>
        [.. (files ?? [])
            .GroupBy(f => (f.SourceDepth, Title: f.SourceDepth == 0 || string.IsNullOrWhiteSpace(f.SourceName) ? OwnFilesGroupHeader : f.SourceName!))
            .OrderBy(g => g.Key.SourceDepth)
            .ThenBy(g => g.Key.Title, StringComparer.OrdinalIgnoreCase)
            .Select(g => new KedgeFileGroup(g.Key.Title, g.Key.SourceDepth, [.. g]))];
}
