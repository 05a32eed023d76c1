namespace Telbevex.Base.Kedge;

/// <summary>
/// One segment of a folder hierarchy breadcrumb.
/// </summary>
public sealed record KedgeHierarchySegment(int ObjId, string Name);

/// <summary>
/// A folder hierarchy path: its root folder and the segments below it.
/// </summary>
public sealed record KedgeHierarchyPath(
    string RootFolderName,
    int RootFolderId,
    IReadOnlyList<KedgeHierarchySegment> Segments)
{
    /// <summary>
    /// Shown as the breadcrumb when Segments is null or empty, so a path always renders as some
    /// text.
    /// </summary>
    public const string TopLevelLabel = "(top level)";

    /// <summary>Segment names joined with " › ", or
    /// <see cref="TopLevelLabel"/> when there are none.</summary>
    public string Breadcrumb =>
        Segments is { Count: > 0 }
            ? string.Join(" › ", Segments.Select(s => s.Name))
            : TopLevelLabel;
}

/// <summary>
/// One row of modelling-span connections, already in display form.
/// </summary>
public sealed record KedgeEdge(
    string GroupHeader,
    int OtherId,
    string OtherName,
    string OtherType,
    string OtherIconKind,
    int OtherB,
    int OtherC,
    bool Outbound,       // this → other
    bool IsContainment);

/// <summary>
/// An attribute section: a header and its displayed attributes.
/// </summary>
public sealed record KedgeAttSection(
    string Header,
    IReadOnlyList<KedgeAttDisplay> Atts);

/// <summary>
/// A group of edges under one header in the relationships panel.
/// </summary>
public sealed record KedgeEdgeGroup(
    string Header,
    IReadOnlyList<KedgeEdge> Edges);

/// <summary>
/// Schema lookups for the 4-tuple instance model. Thing tysubs are
/// matched EXACTLY by the observed (A,B,C); relation tysubs by
/// (RtA,RtB,RtC). One special rule: a DOMAIN instance whose exact
/// tuple is not declared by the schema falls back to the supertype
/// entry ((A,0,0)). This rule fires ONLY for domain types.
/// Attributes are always matched exactly by id.
/// </summary>
public static class KedgeSchemaLookups
{
    /// <summary>
    /// Does a linear scan of Things, with no index, on every lookup.
    /// </summary>
    public static ResolvedThingType? FindThing(this KedgeSchema s, int a, int b, int c)
    {
        // The first match in schema order wins, so a duplicate declaration of the same tuple
        // shadows any later one.
        ResolvedThingType? exact = s.Things.FirstOrDefault(t => t.A == a && t.B == b && t.C == c);
        if (exact is not null) return exact;
        // Fallback: domain objects only.
        if (!KedgeAnchors.IsDomainObjType(a)) return null;
        // Only reached when the exact tuple is missing for a domain type. If the schema declares
        // no (A,0,0) supertype entry either, this still returns null.
        return s.Things.FirstOrDefault(t => t.A == a && t.B == 0 && t.C == 0);
    }

    public static ResolvedRelType? FindRel(this KedgeSchema s, int rtA, int rtB, int rtC)
    {
        ResolvedRelType? exact = s.Rels.FirstOrDefault(r => r.RtA == rtA && r.RtB == rtB && r.RtC == rtC);
        if (exact is not null) return exact;
        // Same rule as FindThing: only domain relation types fall back to the (RtA,0,0) supertype
        // entry. Any other undeclared tuple yields null.
        if (!KedgeAnchors.IsDomainRelType(rtA)) return null;
        return s.Rels.FirstOrDefault(r => r.RtA == rtA && r.RtB == 0 && r.RtC == 0);
    }

    /// <summary>
    /// Returns null when the thing type declares no attribute with this id. There is no supertype
    /// fallback here.
    /// </summary>
    public static ResolvedDataAtt? FindAtt(this ResolvedThingType t, int id) =>
        t.Atts.FirstOrDefault(a => a.Id == id);

    /// <summary>
    /// Relation type ids listed as edges: every schema relation, id 1,
    /// and the modelling relation types, distinct and sorted.
    /// </summary>
    public static IReadOnlyList<int> EdgeRelTypeIds(this KedgeSchema s) =>
        s.Rels.Select(r => r.RtA).Append(1).Concat(KedgeAnchors.ModellingRelTypeIds)
            .Distinct().OrderBy(id => id).ToList();
}
