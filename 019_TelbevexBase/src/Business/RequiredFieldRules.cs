using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Base.Business;

/// <summary>
/// A required attribute may not be blank when anyone *checks* it off, not when it is filled in.
///
/// A person legitimately saves a record partway through filling it, so a plain save is not
/// checked. The act of *completing* is what is checked, and the rule is a pure function any
/// client can reach.
/// </summary>
public static class RequiredFieldRules
{
    /// <summary>How many names one refusal lists before it overflows to a count.</summary>
    public const int NameListLimit = 8;

    /// <summary>
    /// Which data types can carry the required marker: String, Date, Numeric, Hyperlink,
    /// Currency, PickList, Barcode, GeoCoords and Time. Every other type cannot be required.
    /// </summary>
    public static bool CanBeRequired(DataTypes t) => t switch
    {
        DataTypes.String or DataTypes.Date or DataTypes.Numeric or DataTypes.Hyperlink
            or DataTypes.Currency or DataTypes.PickList or DataTypes.Barcode
            or DataTypes.GeoCoords or DataTypes.Time => true,
        _ => false
    };

    /// <summary>Read the Required system datum. A definition with no such rule is not required.</summary>
    public static bool IsRequired(DataAtt da)
    {
        // A type that cannot be required is never required, whatever its stored flag says.
        if (da == null || !CanBeRequired(da.C)) return false;
        return da.GetSystemDataRec((int)DataAtt.SysAttIdx.Required)?.vBoolean() ?? false;
    }

    /// <summary>
    /// The states that mean a person believes the work is done. This names them once rather
    /// than leaving each caller to list, and forget, one of them.
    /// </summary>
    public static bool IsDone(ActivityInstance.State s) =>
        s == ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL
            || s == ActivityInstance.State.PC_NeedsFinalApproval
            || s == ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams;

    /// <summary>
    /// Whether this actual move is the completing one. <paramref name="newState"/> is what
    /// was asked for; <paramref name="current"/> is where the activity is now; <paramref name="changes"/>
    /// is what is being written.
    ///
    /// A stated destination decides on its own when it is a done state. Anything else decides
    /// on the state the activity is in: a Save leaves newState at None, and it is checked
    /// only when the activity is already done and something is being written.
    /// </summary>
    public static bool NeedsCheck(ActivityInstance.State current, ActivityInstance.State newState,
        IEnumerable<Tuple<int, string>> changes)
    {
        if (newState != ActivityInstance.State.None) return IsDone(newState);
        // A Save with no changes, or with a null list, is never checked, even on a done activity.
        return IsDone(current) && changes != null && changes.Any();
    }

    /// <summary>
    /// A value counts as empty when it is null, DBNull or whitespace.
    /// </summary>
    public static bool IsEmpty(object v) => v == null || v is DBNull || string.IsNullOrWhiteSpace(v.ToString());

    /// <summary>
    /// The required attributes being left without a value, in layout order, each with the
    /// caption of the set it sits under. A value being written for an attribute is read in
    /// place of its stored one.
    /// </summary>
    public static List<EmptyRequired> EmptyRequiredAttributes(IEnumerable<DataAtt> atts,
        IEnumerable<Tuple<int, string>> changes)
    {
        var result = new List<EmptyRequired>();
        if (atts == null) return result;

        // The values being written, by attribute id.
        var sent = new Dictionary<int, string>();
        foreach (var c in changes ?? Enumerable.Empty<Tuple<int, string>>())
            if (c != null) sent[c.Item1] = c.Item2 ?? "";

        // The set the current attribute falls under, or none once a non-member has been seen.
        DataAtt set = null;
        foreach (var da in atts)
        {
            if (da == null) continue;

            // A header is never itself checked; it only opens a set.
            if (ViewModels.Data.SectionLayoutRules.IsSetHeader(da))
            {
                set = da;
                continue;
            }

            // Anchoring is the nearest header ABOVE, not the last one defined.
            if (set != null && !ViewModels.Data.SectionLayoutRules.IsMemberOf(set, da))
                set = null;

            if (!IsRequired(da)) continue;

            // A written value replaces the stored one even when it is blank, so clearing a field
            // counts as empty.
            var now = sent.TryGetValue(da.id, out var s) ? s : da.DataRec?.v;
            if (!IsEmpty(now)) continue;

            // An attribute with a blank name is still listed, using its id.
            var name = string.IsNullOrWhiteSpace(da.D) ? $"Attribute {da.id}" : da.D.Trim();
            var placement = set == null ? null : ViewModels.Data.SectionLayoutRules.SetCaption(set);
            result.Add(new EmptyRequired(da.id, name,
                string.IsNullOrWhiteSpace(placement) ? null : placement));
        }
        return result;
    }

    /// <summary>The message one refusal carries, naming up to eight fields.</summary>
    public static string Message(IReadOnlyList<EmptyRequired> empty)
    {
        var n = empty.Count;
        // empty must be non-null; an empty list produces "0 required attributes are empty: " with
        // nothing after it.
        var head = (n == 1 ? "1 required attribute is empty" : $"{n} required attributes are empty") + ": ";
        return head + NameList(empty.Select(e => e.Label).ToList());
    }

    private static string NameList(IReadOnlyList<string> labels)
    {
        if (labels.Count <= NameListLimit) return string.Join(", ", labels);
        // Twelve labels show the first eight followed by "and 4 more".
        return string.Join(", ", labels.Take(NameListLimit)) + $" and {labels.Count - NameListLimit} more";
    }

    /// <summary>
    /// One instance's refusal, or null. Kept separate from <see cref="EmptyRequiredAttributes"/>
    /// so a caller can see WHICH fields are empty and phrase it, which a gate answering only
    /// yes or no cannot offer.
    /// </summary>
    public static string Refusal(IEnumerable<DataAtt> atts, ActivityInstance.State current,
        ActivityInstance.State newState, IEnumerable<Tuple<int, string>> changes)
    {
        if (!NeedsCheck(current, newState, changes)) return null;
        var empty = EmptyRequiredAttributes(atts, changes);
        return empty.Count == 0 ? null : Message(empty);
    }

    /// <summary>
    /// Many instances at once, for the Change* entry points which settle a whole list in one
    /// call. Evaluated per instance and reported in aggregate, because a list mixes ones this
    /// applies to and ones it doesn't.
    /// </summary>
    public static string Refusal(IReadOnlyList<Item> items, ActivityInstance.State newState)
    {
        // One item keeps the single-instance wording with its own counts.
        if (items.Count == 1) return Refusal(items[0].Atts, items[0].Current, newState, items[0].Changes);

        var refused = 0;
        var labels = new List<string>();
        foreach (var i in items.Where(i => NeedsCheck(i.Current, newState, i.Changes)))
        {
            var empty = EmptyRequiredAttributes(i.Atts, i.Changes);
            if (empty.Count == 0) continue;
            refused++;
            foreach (var e in empty)
                if (!labels.Contains(e.Label, StringComparer.OrdinalIgnoreCase)) labels.Add(e.Label);
        }
        if (refused == 0) return null;

        // None means a Save, so the wording follows the request rather than each activity's
        // state.
        var verb = newState == ActivityInstance.State.None ? "be saved" : "be completed";
        return $"{refused} of {items.Count} activities cannot {verb}. Required attributes are empty: {NameList(labels)}";
    }

    /// <summary>One empty required attribute and where it sits.</summary>
    public sealed record EmptyRequired(int AttId, string Name, string Placement)
    {
        public string Label => string.IsNullOrWhiteSpace(Placement) ? Name : Name + " (" + Placement + ")";
    }

    /// <summary>What any one instance contributes to a list's aggregate refusal.</summary>
    public sealed record Item(IEnumerable<DataAtt> Atts, ActivityInstance.State Current,
        IEnumerable<Tuple<int, string>> Changes);
}
