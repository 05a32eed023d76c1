/*
 * Builds every line of the draft-restore offer from a DraftPreview's counts and flags plus local
 * times. Lead, Hint, SavedSinceLead, DroppedLine and RestoreButton choose wording by count,
 * singular only at exactly 1, and by ShowInline or SavedSince. FromWhen and OnWhen join a relative
 * day from Day with a Clock time. Both times passed to one call must be on the same local clock,
 * since Day compares their calendar dates.
 */
using System.Globalization;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>Every word the offer shows. Decisions read flags, never these strings.</summary>
public static class ActivityDraftText
{
    public const string Caption = "Unsaved changes";
    public const string SavedSinceCaption = "Unsaved changes, and saved since";
    public const string ChangedSinceGroupTitle = "Changed since your draft";
    public const string ChangedSinceTag = "Changed since";
    public const string Empty = "(empty)";
    public const string Discard = "Discard";
    public const string ShowAll = "Show all";
    public const string ShowLess = "Show less";

    public const string CannotEditNotice = "Your unsaved changes to this activity could not be put back, because you can no longer edit it.";
    public const string NothingFitsNotice = "Your unsaved changes could not be put back, because those fields are no longer on this activity.";

    public static string CaptionFor(DraftPreview preview) => preview.SavedSince ? SavedSinceCaption : Caption;

    /// <summary>The plain line, which always holds: counted, dated, and where they are.</summary>
    public static string Lead(DraftPreview preview, DateTime draftSavedLocal, DateTime nowLocal, CultureInfo? culture = null)
    {
        string count = preview.ChangeCount == 1 ? "1 unsaved change" : $"{preview.ChangeCount} unsaved changes";
        string when = FromWhen(draftSavedLocal, nowLocal, culture);
        // Sections are named only when the list is not shown inline and spans two or more. For
        // example, 3 changes in 2 sections saved yesterday at 16:05 give "You have 3 unsaved
        // changes from yesterday 4:05 pm, in 2 sections."
        string where = preview.ShowInline || preview.SectionCount <= 1 ? string.Empty : $", in {preview.SectionCount} sections";
        return $"You have {count} from {when}{where}.";
    }

    /// <summary>What the button under the list promises, written only where it is true.</summary>
    public static string Hint(DraftPreview preview) => preview.ChangeCount == 1
        ? "Restore puts it back. Discard throws it away."
        : !preview.ShowInline
            ? $"Restore puts all {preview.ChangeCount} back. Discard throws them away."
            : "Restore puts them back. Discard throws them away.";

    public static string SavedSinceLead(DraftPreview preview, DateTime savedSinceLocal, DateTime nowLocal, CultureInfo? culture = null)
    {
        string who = "Someone saved this activity " + OnWhen(savedSinceLocal, nowLocal, culture) + ", after your changes.";
        return preview.ChangedSinceCount switch
        {
            0 => who + " None of your fields were changed since.",
            1 => who + " 1 of your fields was changed since. Restoring replaces its value.",
            var n => who + $" {n} of your fields were changed since. Restoring replaces their values."
        };
    }

    public static string DroppedLine(DraftPreview preview) => preview.DroppedCount switch
    {
        0 => string.Empty,
        1 => "1 change is for a field no longer on this activity and cannot be put back.",
        var n => $"{n} changes are for fields no longer on this activity and cannot be put back."
    };

    /// <summary>
    /// SavedSince takes precedence over ShowInline, so a saved-since offer reads "Restore anyway"
    /// whether or not the list is inline.
    /// </summary>
    public static string RestoreButton(DraftPreview preview) => preview.SavedSince ? "Restore anyway" : preview.ShowInline ? "Restore" : "Restore all";

    public static string FromWhen(DateTime local, DateTime nowLocal, CultureInfo? culture = null) => Day(local, nowLocal, culture, withOn: false) + " " + Clock(local);
    public static string OnWhen(DateTime local, DateTime nowLocal, CultureInfo? culture = null) => Day(local, nowLocal, culture, withOn: true) + " at " + Clock(local);

    /// <summary>lower-case "am/pm", so the text reads the same whatever the host's meridiem case is.</summary>
    public static string Clock(DateTime local)
    {
        // Converts to a 12-hour clock: hour 0 shows as 12 am, 12 as 12 pm and 13 as 1 pm. Minutes
        // are padded and hours are not, so 09:05 gives "9:05 am".
        int h = local.Hour % 12; if (h == 0) h = 12;
        return $"{h}:{local.Minute:00} {(local.Hour < 12 ? "am" : "pm")}";
    }

    private static string Day(DateTime local, DateTime nowLocal, CultureInfo? culture, bool withOn)
    {
        culture ??= CultureInfo.CurrentCulture;
        // Counts whole calendar days between the two dates, ignoring the time of day: 23:59
        // yesterday against 00:01 now is 1, which gives "yesterday". A date after now gives a
        // negative count and falls through to the full date.
        int days = (nowLocal.Date - local.Date).Days;
        if (days == 0) return "today";
        if (days == 1) return "yesterday";
        string on = withOn ? "on " : string.Empty;
        // Two to six days back shows the culture's weekday name. Seven or more shows day and month
        // with no year, such as "3 March" in an English culture.
        if (days is > 1 and < 7) return on + local.ToString("dddd", culture);
        return on + local.ToString("d MMMM", culture);
    }
}
