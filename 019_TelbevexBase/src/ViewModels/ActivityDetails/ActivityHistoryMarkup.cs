using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>One slot an activity history row lights up.</summary>
public sealed record HistoryIconSlot(
    ActivityStateForAppScope? State = null,
    AppIcon? Icon = null,
    UserDrivenEvent.Category? Category = null);

/// <summary>
/// What a history row lights up - three fixed slots, in order.
///
/// <para>A change from one state to another shows the state before in slot 1 and the state
/// after in slot 2. A single state, or the event's category, shows in slot 3. A row written by
/// the system shows its own icon in slot 1.</para>
/// </summary>
public readonly record struct HistoryIconSlots(
    HistoryIconSlot? Icon1,
    HistoryIconSlot? Icon2,
    HistoryIconSlot? Icon3)
{
    /// <summary>Nothing lights up.</summary>
    public static readonly HistoryIconSlots None = new(null, null, null);

    /// <summary>
    /// Each slot shows exactly when it holds a value; a null slot is hidden.
    /// </summary>
    public bool ShowIcon1 => Icon1 is not null;
    public bool ShowIcon2 => Icon2 is not null;
    public bool ShowIcon3 => Icon3 is not null;

    /// <summary>
    /// True when both a before and an after state are shown, with an arrow between them.
    /// </summary>
    public bool ShowIcon12Arrow => Icon1 is not null && Icon2 is not null;

    /// <summary>
    /// False only for None or an equal value, which lets a row skip the icon area.
    /// </summary>
    public bool Any => Icon1 is not null || Icon2 is not null || Icon3 is not null;
}

/// <summary>
/// Decides what an activity's history rows light up.
///
/// <para>Everything here is pure - no database, no state.</para>
///
/// <para><c>bucketFor</c> is injected and maps a state to the state it is shown as.</para>
/// </summary>
public static class HistoryIcons
{
    /// <summary>
    /// The user id the system's own writes carry.
    /// </summary>
    public const int SystemUserTelbevexId = -2;

    /// <summary>
    /// The user id the nightly maintenance run's writes carry.
    /// </summary>
    public const int MaintenanceUserTelbevexId = -3;

    /// <summary>True for either of the reserved writers.</summary>
    public static bool IsSystemAuthor(int userTelbevexId) =>
        userTelbevexId is MaintenanceUserTelbevexId or SystemUserTelbevexId;

    /// <summary>The name shown for a reserved writer, or null for any other user.</summary>
    public static string? SystemAuthorName(int userTelbevexId) => userTelbevexId switch
    {
        MaintenanceUserTelbevexId => "Nightly run",
        SystemUserTelbevexId => "System",
        _ => null,
    };

    public static HistoryIconSlots Resolve(
        int userTelbevexId,
        UserDrivenEvent.Category category,
        int stateBefore,
        int stateAfter,
        Func<ActivityInstance.State, ActivityStateForAppScope?> bucketFor)
    {
        // Checked first, so a null mapper throws even for rows that would never call it.
        ArgumentNullException.ThrowIfNull(bucketFor);

        // Only the system writer gets the cloud icon here; the maintenance writer falls through
        // and is shown like any other user.
        if (userTelbevexId == SystemUserTelbevexId)
        {
            return new HistoryIconSlots(
                Icon1: new HistoryIconSlot(Icon: AppIcon.Cloud),
                Icon2: null,
                Icon3: null);
        }

        // Only these two categories show states; every other category goes to slot 3 whatever the
        // states hold.
        if (category is UserDrivenEvent.Category.None or UserDrivenEvent.Category.UserChangingState)
        {
            // The raw ints are cast without a range check, so a value with no named state still
            // reaches bucketFor.
            var before = (ActivityInstance.State)stateBefore;
            var after = (ActivityInstance.State)stateAfter;

            // None on both sides means nothing changed worth showing, so the row stays
            // blank.
            if (before == ActivityInstance.State.None
                && after == ActivityInstance.State.None)
                return HistoryIconSlots.None;

            // Only one state is worth showing.
            if (before == ActivityInstance.State.None ||
                stateBefore == stateAfter)
            {
                // Covers a first move out of None and a row whose state did not change;
                // either way only the after state shows, in slot 3.
                return State(bucketFor(after));
            }

            // A move back to None shows the state it left rather than the empty one.
            if (after == ActivityInstance.State.None)
                return State(bucketFor(before));

            // A side whose bucket is null leaves its slot empty, which also hides the arrow; e.g.
            // 2 to 5 with 5 unmapped shows only the before state in slot 1.
            return new HistoryIconSlots(
                Icon1: bucketFor(before) is { } from ? new HistoryIconSlot(State: from) : null,
                Icon2: bucketFor(after) is { } to ? new HistoryIconSlot(State: to) : null,
                Icon3: null);
        }

        // Any other event shows its category.
        return new HistoryIconSlots(
            Icon1: null,
            Icon2: null,
            Icon3: new HistoryIconSlot(Category: category));
    }

    /// <summary>True for an event that removes something.</summary>
    public static bool IsDestructive(UserDrivenEvent.Category category) => category switch
    {
        UserDrivenEvent.Category.ActivityUnlinkedFromObject => true,
        UserDrivenEvent.Category.RemoveExecutionTeam => true,
        UserDrivenEvent.Category.PivotTreeDeleted => true,
        _ => false,
    };

    /// <summary>
    /// The icon a slot paints with: the activity icon for a state, the category's icon for a
    /// category, otherwise the slot's own icon, falling back to the comment icon.
    /// </summary>
    public static AppIcon ShapeFor(HistoryIconSlot slot)
    {
        ArgumentNullException.ThrowIfNull(slot);

        // A state wins over a category or icon set on the same slot.
        if (slot.State is not null)
            return AppIcon.Activity;

        return slot.Category is { } category
            ? UserDrivenEvent.IconFor(category)
            : slot.Icon ?? AppIcon.Comment;
    }

    /// <summary>
    /// A state with no bucket gives None, so the row shows nothing rather than an empty slot.
    /// </summary>
    internal static HistoryIconSlots State(ActivityStateForAppScope? s) =>
        s is null ? HistoryIconSlots.None : new(Icon1: null, Icon2: null, Icon3: new(State: s));
}
