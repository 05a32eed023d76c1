namespace Telbevex.Base.Kedge
{
    /// <summary>
    /// Collapsible group of blob files at one recursion depth.
    /// </summary>
    /// <param name="Header">Group header text (e.g. "3 files").</param>
    /// <param name="Depth">Source depth (0 = thing's own files, 1+ = extracted archive members).</param>
    /// <param name="Files">Files in this group.</param>
    public sealed record KedgeFileGroup(string Header, int Depth, IReadOnlyList<KedgeBlobFileDisplay> Files);
}
