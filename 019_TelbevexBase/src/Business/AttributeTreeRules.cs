namespace Telbevex.Base.Business;

/// <summary>
///Which tree folder an attribute sits in, as a plain "Folder/Subfolder" path.
///</summary>
/// <remarks>
///Static and free of WPF and SQL, so the splitting can be tested on its own.
///</remarks>
public static class AttributeTreeRules
{
    /// <summary>
    /// The one character that separates folder names; SplitPath and JoinPath both use it, so a path
    /// splits the way it was joined.
    /// </summary>
    public const char PathSeparator = '/';

    /// <summary>
    ///The folders named by one path, outermost first. "" is the root: no folders.
    ///</summary>
    /// <remarks>
    ///Trimmed and blank-skipped, so a path written or stored with stray spaces names the
    ///folder it looks like -- "Annotations / Position" and "Annotations/Position" are one.
    ///</remarks>
    public static IReadOnlyList<string> SplitPath(string path) =>
        (path ?? "").Split(PathSeparator).Select(p => p.Trim()).Where(p => p.Length > 0).ToList();

    /// <summary>A path from its folders, outermost first; null for the root.</summary>
    public static string? JoinPath(IEnumerable<string> names)
    {
        // Names are trimmed and blanks dropped, the same as in SplitPath, so splitting and then
        // joining gives a canonical path. E.g. " A / /B " comes back as "A/B".
        var parts = names.Select(n => (n ?? "").Trim()).Where(n => n.Length > 0).ToList();
        return parts.Count == 0 ? null : string.Join(PathSeparator, parts);
    }

    /// <summary>
    ///A folder's tick box, from what is ticked among what its scope counts.
    ///</summary>
    /// <remarks>
    ///None ticked is false, fewer than the scope is null (some), the whole scope is true.
    ///</remarks>
    public static bool? TickState(int ticked, int inScope) =>
        inScope > 0 && ticked > 0 ? ticked < inScope ? null : true : false;

    /// <summary>
    ///Whether a click on a folder's box ticks everything: a tick does, and so does the
    ///untick a box showing "some" receives next.
    ///</summary>
    public static bool TickAllOnClick(bool? newValue, bool? current) =>
        newValue == true || (newValue == false && current == null);

    /// <summary>
    ///How many Activity Types an attribute sits on, for an attribute's Used on tip.
    ///</summary>
    /// <remarks>
    ///NOT the placement count: one type can hold an attribute twice.
    ///</remarks>
    public static string UsageText(int types) => types == 1 ? "Used in 1 type" : $"Used in {types:N0} types";

    /// <summary>
    ///"3 chosen", or "" when nothing is chosen.
    ///</summary>
    public static string ChosenText(int count) => count > 0 ? $"{count:N0} chosen" : "";

    /// <summary>What moving an attribute in the tree says when the attribute is in a set.</summary>
    public static string SetMemberMoveRefusal(string attributeName, string setName) =>
        $"'{attributeName}' is in the set '{setName}', so it moves with its set.\n\n"
        + "Drag the set to move all of it. To file this attribute on its own, take it out of the set first: select the set and choose Edit attribute set.";

    /// <summary>What asking to delete a folder says, before anything happens.</summary>
    public static string DeleteFolderConfirm(string folderName) =>
        "Delete the folder '" + folderName + "'?\n\n"
        + "It is empty, so no attribute or set changes.";

    /// <summary>What a folder that still has things in it says when someone asks to delete it.</summary>
    public static string DeleteFolderRefusal(string folderName) =>
        "The folder '" + folderName + "' is not empty.\n\n"
        + "Only an empty folder can be deleted. Drag what is in it somewhere else first.";

    /// <summary>
    ///Reorders among its siblings: the moved items land in their own order at the
    ///point asked for, and the rest keep theirs.
    ///</summary>
    public static List<T> Reorder<T>(IReadOnlyList<T> siblings, IReadOnlyList<T> moving, int insertIndex)
    {
        var movingSet = new HashSet<T>(moving);
        // An insert index out of range is clamped to the ends rather than throwing.
        var at = Math.Clamp(insertIndex, 0, siblings.Count);
        // The index counts slots in the full list. Moved items before it leave the list, so it is
        // shifted back by that many. E.g. siblings [a,b,c,d], moving [a], index 3: the result is
        // [b,c,a,d].
        at -= siblings.Take(at).Count(movingSet.Contains);

        // Takes out the moved items, which are reinserted below.
        var rest = siblings.Where(s => !movingSet.Contains(s)).ToList();
        // Clamped again, in case moving names items that are not among the siblings.
        at = Math.Clamp(at, 0, rest.Count);
        // Distinct keeps the first of any duplicate, so an item cannot be inserted twice. Moved
        // items keep their own order, not their order among the siblings.
        rest.InsertRange(at, moving.Distinct());
        return rest;
    }
}
