using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.Business;

/// <summary>
/// Pure formatter for a codes question's place in the pivot tree: the path shown to the user
/// (root -> .. -> the type's own name) and the folder IDs spanning that root line.
/// </summary>
public static class ConfigProblemPaths
{
    /// <summary>Path segment separator.</summary>
    public const string Separator = @"\";

    /// <summary>Appended to the name of a type that has no place in the tree (missing, a folder,
    /// or sitting directly at the root).</summary>
    public const string NotFiledSuffix = " (not filed)";

    /// <summary>The placement of type <paramref name="typeId"/> (named <paramref name="name"/> -
    /// passed explicitly because a row's Name is its current editable text, while the tree holds
    /// the saved name). FolderIds are empty when the type is not filed.</summary>
    public static ActivityTypePlace Place(int typeId, string name, PivotTreeTypeFilterPicker tree)
    {
        // A null name is treated as empty, so the fallback below uses the tree's saved name and
        // the not-filed text never shows "null".
        name ??= "";

        var node = tree.Find(typeId);
        // A ParentId of zero or less means the type sits at the root, so it has no folder line to
        // show.
        if (node is null || node.IsFolder || node.ParentId <= 0) // no home, typed as a folder, or at the root
            return new ActivityTypePlace(name + NotFiledSuffix, false, []);

        // Ancestors nearest-first: reverse for root-first order.
        var rootFirst = Enumerable.Reverse(tree.Ancestors(typeId)).ToList();
        // Find must succeed for every ID that Ancestors returns. The ! assumes the tree's
        // ancestors are always its own nodes.
        var names = rootFirst.Select(id => tree.Find(id)!.Name).ToList();

        // The type's own name. When the type's name already IS its parent folder's, don't
        // repeat it.
        var own = name.Length > 0 ? name : node.Name;
        // The comparison trims and ignores case. For example, parent "Pumps" and type " pumps"
        // give "Pumps", not "Pumps\pumps".
        if (names.Count == 0 || !string.Equals(names[^1].Trim(), own.Trim(), StringComparison.CurrentCultureIgnoreCase))
            names.Add(own);

        // FolderIds holds only the ancestors, root first. The type's own ID is never part of it.
        return new ActivityTypePlace(string.Join(Separator, names), true, rootFirst);
    }
}
