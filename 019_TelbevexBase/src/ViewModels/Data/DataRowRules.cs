using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data;

/// <summary>
/// The client-side rule/formatting engine behind the activity Data tab's dynamic rows — the
/// pure, platform-free logic that turns a DataAtt definition + a stored DataRec value into the
/// display/edit decisions the row template and the per-row picker are bound to.
///
/// <para><b>SystemData indexes</b> read here:</para>
/// <list type="bullet">
///   <item><description>index 0 — Long Description: the row's second, gray text line.</description></item>
///   <item><description>index 2 — Picklist Items: the picklist's <c>;</c>-delimited items.</description></item>
///   <item><description>index 4 — Picklist Default: the picklist item preselected when the DataRec has no saved value.</description></item>
/// </list>
/// </summary>
public static class DataRowRules
{
    /// <summary>
    /// The pending-changes text: "1 unsaved change" or "{n} unsaved changes".
    /// </summary>
    public static string ChangeBannerText(int changeCount) =>
        changeCount == 1 ? "1 unsaved change" : $"{changeCount} unsaved changes";

    /// <summary>Note shown when data entry is not enabled for the activity.</summary>
    public const string EditabilityNote =
        "Data entry is not enabled for this activity — values shown read-only.";

    /// <summary>Headline of the data tab's empty panel (no rows to build).</summary>
    public const string EmptyHeadline = "No data fields";

    /// <summary>Hint of the data tab's empty panel.</summary>
    public const string EmptyHint = "This activity's template doesn't define any data attributes.";

    /// <summary>The last-edit line that doubles as the "not yet filled" signal.</summary>
    public const string LastEditedNever = "last edited: never";

    /// <summary>
    /// DataItem type 8 (PASS-FAIL-NA): the int it stores is a 1-based INDEX into its picklist
    /// (<c>v=1</c> Pass, <c>v=2</c> Fail, <c>v=3</c> N/A), so the row never renders that index
    /// as-is (<see cref="LegacyPassFailNAText"/>).
    /// </summary>
    public const Objects.DataAtt.DataTypes LegacyPassFailNA = (Objects.DataAtt.DataTypes)8;

    /// <summary>
    /// True for the full-width block-shaped data rows (types 13 to 16), which render their own
    /// block rather than a value in the right column.
    /// </summary>
    public static bool IsFullWidthBlock(Objects.DataAtt.DataTypes t) =>
        t is Objects.DataAtt.DataTypes.TextBlock
          or Objects.DataAtt.DataTypes.ImageBlock
          or Objects.DataAtt.DataTypes.AttachmentBlock
          or Objects.DataAtt.DataTypes.HyperlinkBlock;

    /// <summary>
    /// True when the data tab has no rows to build — every section's attribute list is missing or
    /// empty (and a <c>null</c> section list counts too). Drives the empty panel.
    /// </summary>
    public static bool HasNoFields(System.Collections.Generic.IEnumerable<DataAttSection_VM>? sections) =>
        sections == null || sections.All(s => s.Atts == null || s.Atts.Count == 0);

    /// <summary>
    /// The row's long description — SystemData index 0, the gray line under the attribute name.
    /// <c>null</c> when the template defines none.
    /// </summary>
    public static string? LongDescription(Objects.DataAtt da) =>
        da.GetSystemDataRec(0)?.vString();

    /// <summary>
    /// The row's header: the label (<see cref="LabelFor"/>) plus the <see cref="IsRequired"/> flag.
    /// </summary>
    public static DataRowHeader HeaderFor(Objects.DataAtt da) =>
        LabelFor(da) with { Required = IsRequired(da) };

    /// <summary>
    /// True when the row is mandatory; delegates to
    /// <see cref="Telbevex.Base.Business.RequiredFieldRules.IsRequired"/>.
    /// </summary>
    public static bool IsRequired(Objects.DataAtt da) =>
        Telbevex.Base.Business.RequiredFieldRules.IsRequired(da);

    /// <summary>
    /// The row's label: the attribute name, with the long description as detail when it
    /// differs from the name; the long description alone when the name is empty.
    /// </summary>
    private static DataRowHeader LabelFor(Objects.DataAtt da)
    {
        // A null name becomes empty and is trimmed, so a name of only spaces counts as no name
        // below.
        var name = (da.D ?? string.Empty).Trim();
        var longDesc = LongDescription(da)?.Trim();
        // With no long description the header is the name alone, even when that name is empty.
        if (string.IsNullOrEmpty(longDesc)) return new DataRowHeader(name, null);
        if (name.Length == 0) return new DataRowHeader(longDesc, null);
        // A case-insensitive match means the description only repeats the name, so no second line
        // is shown.
        return string.Equals(name, longDesc, StringComparison.OrdinalIgnoreCase)
            ? new DataRowHeader(name, null)
            : new DataRowHeader(name, longDesc);          // primary + verbose detail
    }

    /// <summary>
    /// Text Block: the row's text — the long description, falling back to the row name when the
    /// template defines none.
    /// </summary>
    public static string TextBlockText(Objects.DataAtt da) =>
        LongDescription(da) ?? da.D ?? string.Empty;

    /// <summary>
    /// Hyperlink: the URL to navigate (the long description); empty when no description is defined.
    /// </summary>
    public static string HyperlinkBlockUrl(Objects.DataAtt da) =>
        LongDescription(da) ?? string.Empty;

    /// <summary>
    /// Hyperlink: the row's display name — the attribute name (<c>D</c>).
    /// </summary>
    public static string HyperlinkBlockText(Objects.DataAtt da) => da.D ?? string.Empty;

    /// <summary>
    /// The picklist items (SystemData index 2, <c>;</c>-delimited), or <c>null</c> when the
    /// template defines none. Items are returned verbatim.
    /// </summary>
    public static List<string>? PicklistItems(Objects.DataAtt da)
    {
        var raw = da.GetSystemDataRec(2)?.vString();
        if (raw == null) return null;
        // Split keeps empty entries: "a;;b" gives three items with a blank middle one, and an
        // empty string gives one blank item.
        return raw.Split(';').ToList();
    }

    /// <summary>
    /// Decode a <see cref="LegacyPassFailNA"/> row's stored value for display: the value is a
    /// 1-based index into its picklist, falling back to "Pass", "Fail", "N/A" when the picklist
    /// is missing or blank. <c>""</c> for an unset/non-positive index, an index past the item
    /// list, or a non-int value.
    /// </summary>
    public static string LegacyPassFailNAText(Objects.DataAtt da, Objects.DataRec? rec)
    {
        // A null, non-numeric, zero or negative value shows nothing. Index 2 reads items[1].
        if (!int.TryParse(rec?.vString(), out var index) || index < 1) return string.Empty;
        var items = PicklistItems(da);
        // A picklist of only separators or blanks, such as ";;", falls back to the three built-in
        // labels.
        if (items == null || items.All(string.IsNullOrWhiteSpace))
            items = new List<string> { "Pass", "Fail", "N/A" };
        // An index past the end shows nothing; index 4 against three items gives "".
        return index > items.Count ? string.Empty : items[index - 1];
    }

    /// <summary>
    /// The picklist default item (SystemData index 4), or <c>null</c> when none.
    /// </summary>
    public static string? PicklistDefault(Objects.DataAtt da)
    {
        var raw = da.GetSystemDataRec(4)?.vString();
        // An empty stored default is treated the same as no default.
        return string.IsNullOrEmpty(raw) ? null : raw;
    }

    /// <summary>
    /// Default-on-open seeding for a picklist row: when there is no saved value, the picklist
    /// default is preselected and marked as a seed. A saved value is never overwritten. The
    /// selected value is appended to the items when they don't already contain it, so the
    /// control always holds the value it displays.
    /// </summary>
    public static PicklistSeeding SeedPicklist(Objects.DataAtt da, string? currentValue)
    {
        // PicklistItems builds a new list on each call, so appending below never touches the
        // stored definition.
        var items = PicklistItems(da) ?? new List<string>();
        if (string.IsNullOrEmpty(currentValue))
        {
            var seed = PicklistDefault(da);
            if (seed != null)
            {
                // Contains is an ordinal, case-sensitive match, so "pass" is appended beside an
                // existing "Pass".
                if (!items.Contains(seed)) items.Add(seed);
                return new PicklistSeeding(seed, Seeded: true, items);
            }
        }
        else if (!items.Contains(currentValue))
        {
            items.Add(currentValue);
        }
        // With no saved value and no default, the empty or null current value is returned
        // unchanged and is not marked as a seed.
        return new PicklistSeeding(currentValue, Seeded: false, items);
    }

    /// <summary>
    /// The last-edit line:
    /// <c>"last edited: " + user + " on " + date.ToLongDateString() + " at " +
    /// date.ToLocalTime().ToShortTimeString()</c>; a <c>null</c> date gives
    /// <see cref="LastEditedNever"/>.
    /// </summary>
    public static string LastEditText(string? user, DateTime? date)
    {
        if (date == null) return LastEditedNever;
        var d = date.Value;
        // Only the time part is converted with ToLocalTime; the date part is formatted as the
        // value stands.
        return $"last edited: {user} on {d.ToLongDateString()} at {d.ToLocalTime().ToShortTimeString()}";
    }

    /// <summary>
    /// The last-edit line for a loaded row — looks up the DataRec's history record by
    /// <c>idD</c>. <c>null</c> for a missing or unsaved DataRec (idD &lt;= 0); a missing history
    /// entry gives <see cref="LastEditedNever"/>.
    /// </summary>
    public static string? LastEditLine(Objects.DataRec? dr, IEnumerable<ActivityDataRecHistory>? history)
    {
        int idD = dr?.idD ?? 0;
        // An unsaved row (idD <= 0) gets no line at all, which keeps it apart from a saved row
        // that reads "never".
        if (idD <= 0) return null;
        // When history holds several entries for one idD, the first one wins.
        var entry = history?.FirstOrDefault(h => h.IdD == idD);
        return LastEditText(entry?.LastModified_User, entry?.LastModified_Date);
    }

    /// <summary>
    /// The sign-off column header: the team's sign-off button title (SystemData index 3),
    /// trimmed and uppercased; when unset, an abbreviation of the team name
    /// (<see cref="AbbreviateName"/>).
    /// </summary>
    public static string SignoffColumnHeader(ActivityAssignmentAndPlan plan)
    {
        var team = plan.Parent;
        // A parent that is not a Team has no button title to read, so it goes straight to the name
        // abbreviation.
        if (team is Team team_Obj)
        {
            var btnTitle = team_Obj.GetSystemDataRec(3)?.vString();
            // For example, " qa check " becomes "QA CHECK". A title of only whitespace falls back
            // to the abbreviation.
            if (!string.IsNullOrWhiteSpace(btnTitle)) return btnTitle.Trim().ToUpperInvariant();
        }
        return AbbreviateName(team?.D);
    }

    /// <summary>
    /// An initials abbreviation of a name for a narrow header: parenthesized parts are dropped,
    /// "and/of/the/&amp;/-" are skipped, and so are words not starting with a letter or digit.
    /// A one-word name contributes its first four letters/digits; otherwise the first letters of
    /// up to four words. Uppercased.
    /// </summary>
    public static string AbbreviateName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;
        // Words are split on spaces only. For example, "Quality Assurance (QA) and Testing" drops
        // "(QA)" and "and", leaving "QAT".
        var words = Regex.Replace(name, @"\([^)]*\)", " ")
                         .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                         .Where(w => !AbbreviationSkipWords.Contains(w) && char.IsLetterOrDigit(w[0])).ToList();
        // A name made only of skip words or symbols, such as "& -", abbreviates to "".
        if (words.Count == 0) return string.Empty;
        // A single word keeps its first four letters or digits, so "Engineering" becomes "ENGI".
        // Several words keep one initial each, up to four.
        return (words.Count == 1
            ? new string(words[0].Where(char.IsLetterOrDigit).Take(4).ToArray())
            : new string(words.Select(w => w[0]).Take(4).ToArray())).ToUpperInvariant();
    }

    /// <summary>
    /// The sign-off plans: those with a real parent (<c>id &gt; 0</c>) and the
    /// <c>ForChecking</c> required action.
    /// </summary>
    public static IEnumerable<ActivityAssignmentAndPlan> SignoffAssignments(
        IEnumerable<ActivityAssignmentAndPlan>? plans) =>
        plans?.Where(IsSignoffAssignment) ?? Enumerable.Empty<ActivityAssignmentAndPlan>();

    /// <summary>True for one sign-off plan: <see cref="SignoffAssignments"/>' single-plan predicate.</summary>
    public static bool IsSignoffAssignment(ActivityAssignmentAndPlan plan) =>
        plan?.Parent != null && plan.Parent.id > 0
        && plan.Assignment?.rtB == Rel.Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking;

    /// <summary>
    /// One <see cref="DataSignoff_VM"/> per sign-off plan, carrying each team's approval state
    /// from <paramref name="existing"/>. Only the row of the session's team
    /// (<paramref name="sessionTeamAeId"/>) is enabled.
    /// </summary>
    public static List<DataSignoff_VM> BuildSignoffs(int idD,
        IEnumerable<ActivityAssignmentAndPlan>? plans,
        IEnumerable<DataSignoff_VM>? existing,
        int sessionTeamAeId)
    {
        var result = new List<DataSignoff_VM>();
        foreach (var plan in SignoffAssignments(plans))
        {
            var teamId = plan.Parent.id;
            // The prior state is matched on both the row and the team. Without a match the button
            // starts unapproved.
            var prior = existing?.FirstOrDefault(x => x.idD == idD && x.TeamAE_id == teamId);
            // Only buttons whose team id equals the session's team id are enabled. The rest
            // display state but cannot be toggled.
            result.Add(new DataSignoff_VM(idD, teamId, prior?.IsApproved ?? false)
                { IsEnabled = teamId == sessionTeamAeId });
        }
        return result;
    }

    /// <summary>
    /// The active sign-off: the first enabled button's <c>(IsApproved, idD)</c>,
    /// or <c>null</c> when there is none.
    /// </summary>
    public static Tuple2_BoolInt? ActiveSignoff(IEnumerable<DataSignoff_VM>? signoffs)
    {
        // If more than one button is enabled, only the first one decides the active sign-off.
        var enabled = signoffs?.FirstOrDefault(s => s.IsEnabled);
        return enabled != null ? new Tuple2_BoolInt(enabled.IsApproved, enabled.idD) : null;
    }

    /// <summary>
    /// The stored string for a date: <see cref="ScheduleDerivation.DateAttTicks"/> of the
    /// date's day; empty for no date.
    /// </summary>
    public static string DateWire(DateTime? date) =>
        date == null ? string.Empty : ScheduleDerivation.DateAttTicks(date.Value.Date).ToString();

    /// <summary>
    /// Decode a stored date string (ticks) to a whole-day <c>DateTime</c>. <c>null</c> for an
    /// empty or non-numeric value, or ticks outside <c>1..DateTime.MaxValue.Ticks</c>.
    /// </summary>
    public static DateTime? DateFromWire(string? raw)
    {
        // An empty or non-numeric value reads as no date.
        if (string.IsNullOrEmpty(raw) || !long.TryParse(raw, out var ticks)) return null;
        // Zero ticks are rejected along with negative values, so "0" reads as no date rather than
        // the first day of year 1.
        if (ticks <= 0 || ticks > DateTime.MaxValue.Ticks) return null;
        // Any time-of-day in the stored ticks is dropped, so only the day survives.
        return new DateTime(ticks).Date;
    }

    /// <summary>
    /// The stored string for a time of day: the <c>TimeSpan</c>'s ticks; <c>null</c> for no time.
    /// </summary>
    public static string? TimeWire(TimeSpan? time) => time?.Ticks.ToString();

    /// <summary>
    /// Decode a stored time string (ticks) to a <c>TimeSpan</c>. <c>null</c> for a non-numeric
    /// or negative value.
    /// </summary>
    public static TimeSpan? TimeFromWire(string? raw) =>
        long.TryParse(raw, out var ticks) && ticks >= 0 ? TimeSpan.FromTicks(ticks) : null;

    /// <summary>Noise words skipped by <see cref="AbbreviateName"/>.</summary>
    private static readonly HashSet<string> AbbreviationSkipWords =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "and", "of", "the", "&", "-" };
}
