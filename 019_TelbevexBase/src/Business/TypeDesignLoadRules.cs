namespace Telbevex.Base.Business;

/// Rules for loading the Design tab's inputs, pure, so they are tested without a database.
///
/// Keeping a value's link and removing a value are one save, as the Work tab opens a
/// list cleared. So the sets not kept have to be taken off what the record holds now,
/// which is a blank list when there are none, so a blank list has to be turned by a
/// save instead of quietly doing nothing.
public static class TypeDesignLoadRules
{
    /// Shown when the design did not open for a show that expected one. Saving would
    /// have the item values out from under the records.
    public const string NotLoadedMessage = "The design could not be loaded. Close and try again.";

    /// Shown when a save could not read the design. No design decisions are written when
    /// the stored design is not known, so the sets on the activities link are not
    /// touched either.
    public const string SaveRefusedMessage =
        "The design was not loaded, so nothing on the Design tab was saved. Close and try again.";

    public const string ListNotLoadedTitle = "The attributes could not be loaded";
    public const string ListNotLoadedHint = "Close and try again.";

    /// The items on an activity type to take off its link.
    ///
    /// A blank list is not one of them. It is the answer when every set is kept, and
    /// <c>UPDATE</c> with a blank list "moved" nothing, so the IDs that follow the list
    /// are not cut off and an attribute stays on under a removed value. <paramref name="loaded"/>
    /// is required, so a caller that does not know what to compare against fails to
    /// compile instead of unlinking what it last read.
    public static List<int> RowsToUnlink(
        IEnumerable<int>? onTypeNow, IEnumerable<int>? kept, IEnumerable<int>? loaded, bool designLoaded)
    {
        // With no design loaded, or nothing on the type, nothing is unlinked, so a failed load
        // cannot detach items it never read.
        if (!designLoaded || onTypeNow == null)
            return [];

        // A null kept list counts as keeping nothing, and a null loaded list as having seen
        // nothing.
        var keep = kept == null ? [] : new HashSet<int>(kept);
        var seen = loaded == null ? [] : new HashSet<int>(loaded);
        // An item is unlinked only if it was in the loaded design and not kept, so an item added
        // since the load stays linked. Example: now {1,2,3}, kept {2}, loaded {1,2} gives [1].
        return onTypeNow.Where(id => !keep.Contains(id) && seen.Contains(id)).Distinct().ToList();
    }
}
