namespace Telbevex.Base.Business.Xer;

/// <summary>
/// A pure adjacency-list tree projection: one input per node, its tree position named by
/// <see cref="XerImportNode.ParentKey"/>.
/// </summary>
/// <param name="Key">The node's own identity; its children name it as <see cref="ParentKey"/>.</param>
/// <param name="ParentKey">The key of the node's parent.</param>
/// <param name="Name">The node's display name.</param>
public sealed record XerImportNode (int Key, int ParentKey, string Name);
