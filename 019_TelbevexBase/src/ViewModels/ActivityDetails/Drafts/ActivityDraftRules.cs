using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>one control on the activity's current form.</summary>
public sealed record DraftFormField(int AttId, DataAtt.DataTypes Type, string Label,
    string SectionTitle, int SectionOrder, int RowOrder, string? SavedWire, string? CurrentWire)
{
    /// <summary>
    /// A control that holds no value never counts as unsaved, whatever its wire strings say.
    /// </summary>
    public bool IsUnsaved => UnsavedFieldRules.HoldsValue(Type) && UnsavedFieldRules.IsUnsaved(Type, SavedWire, CurrentWire);
}

/// <summary>what the window can see about its present state, without doing anything about it.</summary>
public sealed record DraftOpenContext(
    DateTime NowUtc,
    bool CanEdit,
    bool IsOnline,
    long? ServerLastModifiedTicks,
    IReadOnlyCollection<DraftFormField> Form);

/// <summary>Pure decisions about a draft. No timers, disk, network or UI.</summary>
public static class ActivityDraftRules
{
    /// <summary>
    /// Seven days measured from the last save, not from when the draft was started.
    /// </summary>
    public static readonly TimeSpan KeepFor = TimeSpan.FromDays(7);

    /// <summary>Expired at the window exactly.</summary>
    public static bool IsExpired(ActivityDraft draft, DateTime nowUtc) => nowUtc - draft.SavedUtc >= KeepFor;

    /// <summary>
    /// One field per control, in the order it is shown. The base is the one it was <i>first</i> written against, carried over when it
    /// is edited again; the value is always the one after the latest edit.
    /// </summary>
    public static ActivityDraft? BuildDraft(ActivityDraftKey key, int typeId, string activityName, DateTime nowUtc,
        long? serverLastModifiedTicks, ActivityDraft? previous, IEnumerable<DraftFormField> form)
    {
        if (!key.IsValid) return null;
        // Earlier bases are reused only for the same key; duplicate ids keep their first entry.
        var earlier = previous is not null && previous.Key == key
            ? previous.Fields.GroupBy(f => f.AttId).ToDictionary(g => g.Key, g => g.First())
            : new Dictionary<int, ActivityDraftField>();
        // Duplicate controls with one AttId yield a single field, the first in form order.
        var fields = form.Where(f => f.IsUnsaved).GroupBy(f => f.AttId).Select(g => g.First())
            .Select(f => new ActivityDraftField(f.AttId,
                earlier.TryGetValue(f.AttId, out var e) ? e.BaseValue : f.SavedWire ?? string.Empty,
                f.CurrentWire ?? string.Empty))
            .ToList();
        // Nothing unsaved means no draft at all, so callers can delete rather than store an empty
        // one.
        if (fields.Count == 0) return null;
        // Re-saving the same activity keeps the original start time and server ticks, so the
        // saved-since check still compares against the state the edits began from.
        bool again = previous is not null && previous.Key == key;
        return new ActivityDraft(key, typeId, activityName ?? string.Empty,
            again ? previous!.StartedUtc : nowUtc, nowUtc,
            again ? previous!.ServerLastModifiedTicks : serverLastModifiedTicks, fields);
    }

    /// <summary>Replaces every base with the given field's current saved wire. The value never moves.</summary>
    public static ActivityDraft RebaseAfterRestore(ActivityDraft draft, IReadOnlyCollection<DraftFormField> form,
        long? serverLastModifiedTicks, DateTime nowUtc)
    {
        // Several controls may share an AttId; the first one's saved wire is used.
        var saved = form.GroupBy(f => f.AttId).ToDictionary(g => g.Key, g => g.First().SavedWire ?? string.Empty);
        // Fields whose control is gone keep their old base unchanged.
        var fields = draft.Fields.Select(f => saved.TryGetValue(f.AttId, out var wire) ? f with { BaseValue = wire } : f).ToList();
        return draft with { Fields = fields, ServerLastModifiedTicks = serverLastModifiedTicks, SavedUtc = nowUtc };
    }

    /// <summary>What is actually put back, after the one check the field-count preview cannot make.</summary>
    public static IReadOnlyList<ActivityDraftField> FieldsToRestore(ActivityDraft draft, IReadOnlyCollection<DraftFormField> form)
    {
        // Compares the draft value with the form's saved value now, so a field whose saved value
        // already equals the draft drops out here though the preview counted it.
        var byId = form.GroupBy(f => f.AttId).ToDictionary(g => g.Key, g => g.First());
        return draft.Fields.Where(f => byId.TryGetValue(f.AttId, out var on)
            && UnsavedFieldRules.HoldsValue(on.Type) && UnsavedFieldRules.IsUnsaved(on.Type, on.SavedWire, f.DraftValue)).ToList();
    }

    /// <summary>Changes this build cannot put back because the control is gone.</summary>
    public static int DroppedCount(ActivityDraft draft, IReadOnlyCollection<DraftFormField> form)
    {
        // Counts ids only; a field whose control exists but holds no value is not counted as
        // dropped.
        var ids = form.Select(f => f.AttId).ToHashSet();
        return draft.Fields.Count(f => !ids.Contains(f.AttId));
    }

    /// <summary>
    /// True only when there is evidence somebody saved the activity after the draft was made — a different <c>ModifyTimeTicks</c>.
    /// Offline that evidence does not exist, so it is never claimed.
    /// </summary>
    public static bool IsSavedSince(ActivityDraft draft, DraftOpenContext ctx) =>
        ctx.IsOnline && draft.ServerLastModifiedTicks is { } was && ctx.ServerLastModifiedTicks is { } now && now > was;

    /// <summary>Needs the server's current saved wire, so it is only ever known online — anything else returns false rather than guessing.</summary>
    public static bool IsChangedSince(ActivityDraftField field, DraftFormField onForm, bool isOnline) =>
        isOnline && UnsavedFieldRules.IsUnsaved(onForm.Type, field.BaseValue, onForm.SavedWire);

    public static DraftOpenAction Decide(ActivityDraft? draft, DraftOpenContext ctx)
    {
        // Checks run in order: expiry first, so an old draft is deleted even when the user cannot
        // edit.
        if (draft is null || draft.Fields.Count == 0) return DraftOpenAction.None;
        if (IsExpired(draft, ctx.NowUtc)) return DraftOpenAction.DeleteExpired;
        if (!ctx.CanEdit) return DraftOpenAction.DeleteCannotEdit;
        // Every field gone is reported separately from nothing left to restore, since each gets
        // its own notice.
        if (DroppedCount(draft, ctx.Form) == draft.Fields.Count) return DraftOpenAction.DeleteNothingFits;
        if (FieldsToRestore(draft, ctx.Form).Count == 0) return DraftOpenAction.DeleteNothingToRestore;
        return DraftOpenAction.Ask;
    }
}
