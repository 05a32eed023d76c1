namespace Telbevex.Base.Business;

/// <summary>
/// A question's location within the codes tree: the full path as shown to the user, whether it is
/// filed in the tree, and the folder IDs of the root line it sits under. Derived from the tree -
/// never stored - so a question cannot carry a stale path.
/// </summary>
public sealed record ActivityTypePlace(string DisplayName, bool IsFiled, IReadOnlyList<int> FolderIds);
