namespace Telbevex.Base.Kedge
{
    /// <summary>Thing-scoped context bundling hierarchy and file sections.</summary>
    /// <param name="Hierarchies">Builder hierarchies for the thing.</param>
    /// <param name="Files">Blob file display entries for the thing.</param>
    public sealed record KedgeThingContext(
        IReadOnlyList<KedgeHierarchyPath> Hierarchies,
        IReadOnlyList<KedgeBlobFileDisplay> Files)
    {
        /// <summary>Gets the empty sentinel instance.</summary>
        /// <returns>An empty thing context.</returns>
        public static readonly KedgeThingContext Empty =
            new([], []);
    }
}
