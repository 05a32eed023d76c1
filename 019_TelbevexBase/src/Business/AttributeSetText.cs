namespace Telbevex.Base.Business;

/// <summary>The wording on an attribute set's screens and messages.</summary>
/// <remarks>
///Static and free of anything Windows, so the wording can be read and tested on
///its own.
/// </remarks>
public static class AttributeSetText
{
    /// <summary>How many placements a refusal names before the rest are counted.</summary>
    public const int RefusalListLimit = 10;

    /// <summary>"Not yet used on any Activity Type."</summary>
    /// <remarks>Said instead of "Used on 0 Activity Types", which is what the count alone prints.</remarks>
    public const string NotYetUsed = "Not yet used on any Activity Type.";

    /// <summary>What the form says is saved with a set.</summary>
    public const string UsageAsks = "· Save asks before it changes them.";

    /// <summary>Why a set cannot be saved yet.</summary>
    /// <remarks>Said inline, because hiding Save without a word left the screen unexplained.</remarks>
    public const string SaveNeeds = "Save needs a name and at least one attribute.";

    /// <summary>
    ///"1 Activity Type" for one, "3 Activity Types" for the rest.
    ///</summary>
    public static string Plural(int n, string one, string many) =>
        n == 1 ? $"1 {one}" : $"{n:N0} {many}";

    /// <summary>
    /// The set-line wording counts lower-case "type"/"types", unlike the "Activity Type" wording of
    /// the usage lines.
    /// </summary>
    private static string Types(int n) => Plural(n, "type", "types");

    /// <summary>"Used on 3 Activity Types", or <see cref="NotYetUsed"/> when there are none.</summary>
    /// <remarks>Both must be non-zero to count as used.</remarks>
    public static string UsageLine(int types, int placements) =>
        placements > 0 && types > 0 ? "Used on " + Plural(types, "Activity Type", "Activity Types") : NotYetUsed;

    /// <summary>Why a used set cannot be deleted, for the tooltip on the disabled button.</summary>
    public static string DeleteSetOffTip(int types) =>
        "Used on " + Plural(types, "Activity Type", "Activity Types") + ", so it cannot be deleted.";

    /// <summary>The labels a set carries on one Activity Type, for that type's tooltip; "" when there are none.</summary>
    public static string TypeLabelsTip(IReadOnlyList<UsedOnLabel> labels) =>
        labels.Count == 0
            ? ""
            : labels.Count == 1
                ? "Label on this type: " + labels[0].Label
                : "Labels on this type: " + string.Join(", ", labels.Select(l => l.Label));

    /// <summary>What a label's hover shows: the set's section, or that it has none. Never empty.</summary>
    public static string SectionTip(string section) =>
        string.IsNullOrWhiteSpace(section) ? "No section" : "Section: " + section.Trim();

    /// <summary>The comment count with its word, or "" when there are none. One place so a label says it the same way it names it.</summary>
    public static string CommentsText(bool comments, int commentCount) =>
        comments ? (commentCount > 0 ? Plural(commentCount, "comment", "comments") : "Comments on") : "";

    /// <summary>The set's use, one group per Activity Type, ordered by type name.</summary>
    public static List<UsedOnGroup> GroupUsedOn(IEnumerable<UsedOnPlacement> rows)
    {
        // A list plus an index keeps groups in first-seen order before sorting, and lets the sort
        // fall back to the template id when type names tie.
        var groups = new List<(int TemplateId, string TypeName, List<UsedOnLabel> Labels)>();
        // Maps a template id to its slot in groups, so each placement row is looked up once rather
        // than by scanning the list.
        var index = new Dictionary<int, int>();
        foreach (var p in rows)
        {
            // Groups are keyed on the template id, not on the name, so two types sharing a name
            // stay separate groups.
            if (!index.TryGetValue(p.TemplateId, out var i))
            {
                i = groups.Count;
                index[p.TemplateId] = i;
                // A null type name becomes "", so the case-insensitive sort never meets a null.
                groups.Add((p.TemplateId, p.TypeName ?? "", new()));
            }

            // Labels keep the order their rows arrived in; only the groups are sorted. A type
            // carrying the set twice gets two labels here.
            groups[i].Labels.Add(new(
                string.IsNullOrWhiteSpace(p.Label) ? "(no label)" : p.Label,
                CommentsText(p.Comments, p.CommentCount),
                SectionTip(p.Section)));
        }

        // The sort ignores case, so "alpha" and "Beta" sort as a reader expects; equal names then
        // order by template id, so the result does not depend on row order.
        return groups
            .OrderBy(g => g.TypeName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(g => g.TemplateId)
            .Select(g => new UsedOnGroup(g.TemplateId, g.TypeName, g.Labels))
            .ToList();
    }

    /// <summary>One section of the pane: a type name and the labels that set carries on it.</summary>
    public sealed record UsedOnGroup(int TemplateId, string TypeName, IReadOnlyList<UsedOnLabel> Labels);

    /// <summary>One Activity Type the set is used on, as the pane draws it.</summary>
    /// <remarks>
    ///Built one per placement by a caller that has the database, so the grouping is
    ///testable here without one. Comments are on or off per placement -- a type can
    ///carry the set twice and turn comments off on one of them -- so each reference
    ///carries its own flag, and GroupUsedOn does not have to decide for the group.
    ///</remarks>
    /// <param name="CommentCount">How many comments the placement is set to keep. 0 means off, or on with no number given.</param>
    /// <param name="Section">The set's section, passed through to its label's tooltip.</param>
    public readonly record struct UsedOnPlacement(
        int TemplateId, string TypeName, string Label, bool Comments, int CommentCount, string Section = "");

    /// <summary>One label a set carries on an Activity Type, with what to show alongside it.</summary>
    /// <remarks>
    ///CommentsText is "" when the placement keeps none, so a row shows comments only when there are some.
    ///Tip is the set's section, or says it has none.
    ///</remarks>
    public sealed record UsedOnLabel(string Label, string CommentsText, string Tip = "");

    /// <summary>
    ///One placement as a single line: its type, its label, and its comments when they are on.
    ///</summary>
    public static string UsedOnRow(string typeName, string label, int ordinal, int copiesOnType, bool comments,
        int commentCount)
    {
        // A blank label shows "(no label)", the same wording GroupUsedOn uses, so the pane and
        // this line agree.
        var text = typeName + " · " + (string.IsNullOrWhiteSpace(label) ? "(no label)" : label);
        // With comments on and a count of 0, CommentsText gives "Comments on", so the line never
        // ends in a bare separator.
        if (comments)
            text += " · " + CommentsText(true, commentCount);
        return text;
    }

    /// <summary>The one line a set form's Label field keeps for a set with a usage number.</summary>
    public static string FieldLine(string setName, int types, int placements) =>
        !string.IsNullOrWhiteSpace(setName)
            ? $"In set {setName} · used on {Types(types)} · {Plural(placements, "placement", "placements")}"
            : types > 0 ? "Used on " + Types(types) : "Not used on any type";

    /// <summary>"on this form · 2 copies" when the attribute repeats, "on this form" for one, else "".</summary>
    public static string OnThisForm(int copies) =>
        copies > 0 ? copies == 1 ? "on this form" : $"on this form · {copies} copies" : "";

    /// <summary>What saving a used set asks before doing: one confirm, naming what will change.</summary>
    /// <param name="fieldNames">The fields being added.</param>
    /// <param name="types">Activity Types the set is placed on.</param>
    /// <param name="placements">Placements the set has on them. Can exceed the types -- a type can place one set twice.</param>
    /// <param name="rowsAdded">Rows the save inserts in all: each new field on each placement of the set.</param>
    /// <param name="copiesToMake">New copies the existing placements need.</param>
    /// <param name="looseTypes">Types that place the set's fields on their own, outside any placement.</param>
    public static string AddConfirm(string setName, IReadOnlyList<string> fieldNames, int types, int placements,
        int rowsAdded, int copiesToMake, int looseTypes)
    {
        // One field is named in quotes; two or more are counted instead, e.g. "3 attributes".
        var noun = fieldNames.Count == 1 ? "'" + fieldNames[0] + "'" : Plural(fieldNames.Count, "attribute", "attributes");

        var lines = new List<string>
        {
            $"Add {noun} to '{setName}'?",
            $"The set is placed {Plural(placements, "time", "times")} on {Types(types)}. "
            + $"Every placement gets the {(fieldNames.Count == 1 ? "attribute" : "attributes")}: {Plural(rowsAdded, "row", "rows")} in all.",
        };
        // The copies line only appears when some placement repeats; otherwise it would say "0 new
        // copies".
        if (copiesToMake > 0)
            lines.Add(Plural(copiesToMake, "new copy is", "new copies are") + " made for the repeated placements.");
        lines.Add("Each activity of those types gets an empty value to fill in.");

        // Loose types are only mentioned, to make plain that the save does not touch them.
        if (looseTypes > 0)
            lines.Add("It also sits on its own on " + Types(looseTypes) + " that do not place the set. Those stay as they are.");

        // Blank lines between sentences, so each point reads as its own paragraph in the dialog.
        return string.Join("\n\n", lines);
    }

    /// <summary>What pulling a field out of a used set asks before doing. Names what goes, since this is the one remove that is not undoable.</summary>
    public static string RemoveConfirm(string setName, string fieldName, int types, int placements, int rowsRemoved, int valuesToArchive)
    {
        // The archive sentence changes with the count, so a removal that loses nothing says so
        // outright.
        var lines = new List<string>
        {
            $"Remove '{fieldName}' from '{setName}'?",
            $"It comes off every placement of the set: {Plural(rowsRemoved, "row", "rows")} on {Types(types)}.",
            valuesToArchive > 0
                ? Plural(valuesToArchive, "captured value is", "captured values are") + " taken off the activities and kept in the archive."
                : "No captured values are lost.",
            "'" + fieldName + "' stays in the library as an attribute not in a set.",
        };
        return string.Join("\n\n", lines);
    }

    /// <summary>Why a placed set cannot be deleted, listing up to <see cref="RefusalListLimit"/> of its placements and counting the rest.</summary>
    public static string DeleteRefusal(int types, IReadOnlyList<string> placementRows)
    {
        // With no rows given, the refusal is only this sentence, with no list after it.
        var text = "This set is placed on " + Types(types) + " and cannot be deleted. Take it off those types first.";
        if (placementRows.Count == 0) return text;

        // At most RefusalListLimit rows are shown. E.g. 13 rows show 10 bullets and then "and 3
        // more".
        var lines = placementRows.Take(RefusalListLimit).Select(r => "• " + r).ToList();
        if (placementRows.Count > RefusalListLimit)
            lines.Add($"and {placementRows.Count - RefusalListLimit:N0} more");

        return text + "\n\n" + string.Join("\n", lines);
    }

    /// <summary>
    ///What a database refusal is worth saying in a confirm.
    ///</summary>
    public static string RefusalSentence(string fault, string fallback = "The change could not be made.")
    {
        // Only the first non-blank line that is not a stack frame ("at ...") is kept; everything
        // after it is dropped.
        var first = (fault ?? "").Replace("\r", "")
            .Split('\n')
            .Select(l => l.Trim())
            .FirstOrDefault(l => l.Length > 0 && !l.StartsWith("at ", StringComparison.Ordinal));
        // Null, empty, or only stack frames: the caller's fallback wording is used.
        if (first == null) return fallback;

        // The caption names the throw site, then repeats the server's own words.
        // Strip both head and tail, or "System.Data.SqlClient.SqlException
        // (0x80131904): Cannot insert duplicate key." comes out looking as
        // alarming as the report it replaced.
        first = System.Text.RegularExpressions.Regex.Replace(first, @"^(?:[\w.]+(?:Exception|Error)\w*:\s*)+", "");
        // Strips the server's message header so only its own words remain.
        first = System.Text.RegularExpressions.Regex.Replace(
            first, @"^Msg \d+, Level \d+, State \d+, (?:Procedure \w+, )?Line \d+\s*", "");
        // A trace that was folded onto the same line is cut at the first frame from this code
        // base; at position 0 it is left alone, so the result is not emptied.
        var tower = first.IndexOf(" at Telbevex.", StringComparison.Ordinal);
        if (tower > 0) first = first[..tower];
        first = first.Trim();

        // When stripping leaves nothing, the fallback is used, so the confirm never shows an empty
        // sentence.
        return first.Length == 0 ? fallback : first;
    }

    /// <summary>Deleting a set leaves its fields as loose attributes, so the copy has to say that rather than imply the attributes go too.</summary>
    public static string DeleteConfirm(string setName, int fieldCount) =>
        $"Delete set {setName}? Its {Plural(fieldCount, "attribute becomes an attribute not in a set", "attributes become attributes not in a set")}.";

    /// <summary>The wording of the discard confirm, for a new set and for changes to an existing one.</summary>
    public static string DiscardConfirm(bool newSet) =>
        newSet ? "Discard the new set?\n\nNothing has been saved." : "Discard your changes to the set?\n\nNothing has been saved.";

    /// <summary>What the library tree says when someone deletes a field a set is on.</summary>
    public static string FieldInSetRefusal(string fieldName, string setName) =>
        fieldName + " belongs to the set '" + setName + "' and cannot be deleted on its own. Remove it from the set first.";
}
