namespace Telbevex.Base.Kedge;

/// <summary>
/// The resolved Kedge schema: a named, versioned set of Thing types (each with its
/// resolved data atts in <see cref="ResolvedThingType"/>) and Rel types, the shapes
/// <see cref="KedgeProjection"/> and the app's viewers read.
/// </summary>
public sealed record KedgeSchema(
    string SchemaName,
    int SchemaVersion,
    IReadOnlyList<ResolvedThingType> Things,
    IReadOnlyList<ResolvedRelType> Rels)
{
    /// <summary>
    /// Resolves literal zero axes: a Thing declared with <c>A=0</c> is placed on
    /// <c>A=2</c>, and a Rel type declared with <c>rtA=0</c> on <c>rtA=1</c>. Every
    /// other type is returned unchanged.
    /// </summary>
    public KedgeSchema WithResolvedAxes()
    {
        // The with-expression copies the record, so the original schema keeps its zero axes.
        return this with
        {
            Things = Things.Select(t => t.A != 0 ? t : t with { A = 2 }).ToList(),
            Rels = Rels.Select(r => r.RtA != 0 ? r : r with { RtA = 1 }).ToList(),
        };
    }

    /// <summary>No schema loaded (the pre-load/empty state) — zero things, zero rels,
    /// so every row renders readably via its fallback.</summary>
    public static KedgeSchema Empty { get; } = new("(none)", 0, [], []);
}
