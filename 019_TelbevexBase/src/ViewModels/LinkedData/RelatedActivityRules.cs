using System;
using System.Text.RegularExpressions;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// One related-activity row: the instance plus the display strings and the
/// activity state scope its workflow state maps into.
/// </summary>
public sealed record RelatedActivityDisplay(
    int Id,
    string Display,
    string Subtitle,
    string Date,
    ActivityStateForAppScope Bucket,
    int StateId,
    string? TypePath = null);

/// <summary>
/// Pure rules that turn an <see cref="ActivityInstance"/> plus the grouped
/// activity states into row display strings.
/// </summary>
public static class RelatedActivityRules
{
    /// <summary>Builds the display row for one instance against the grouped states.</summary>
    public static RelatedActivityDisplay Build(ActivityInstance a, System.Collections.Generic.List<ActivityStateForAppScope>? groupedStates)
    {
        var state = a.C;
        // A null group list skips the lookup and leaves scope null, so the label falls back to the
        // humanized state.
        var scope = groupedStates != null
            ? groupedStates.GetScopeForState(state)
            : null;
        // `long_description` is the primary label; `short_name` is the short
        // label; the humanized state name is the fallback for a state the
        // grouped states don't know.
        var label = scope?.long_description ?? scope?.short_name ?? Humanize(state);
        // DueDate_planned is read as DateTime ticks; no value gives an empty date.
        var date = a.DueDate_planned is { } d
            ? new DateTime(d).ToString("yyyy-MM-dd")
            : string.Empty;
        // A null name shows as "Activity" plus the id, and that text is also used when comparing
        // against the type path.
        var display = a.D ?? $"Activity {a.id}";
        // Bucket can be null here when no scope matched, even though the record declares it
        // non-null.
        return new RelatedActivityDisplay(a.id, display, label, date, scope!, (int)a.C, TypePathLine(a.TypePath, display));
    }

    /// <summary>
    /// The trimmed type path, or null when it is blank or just repeats the
    /// activity name (case-insensitive).
    /// </summary>
    public static string? TypePathLine(string? typePath, string? activityName)
    {
        if (string.IsNullOrWhiteSpace(typePath))
        {
            return null;
        }
        var trimmed = typePath.Trim();
        // Compared after trimming both sides and ignoring case, so " Inspect " matches "inspect"
        // and returns null.
        if (!string.Equals(trimmed, activityName?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }
        return null;
    }

    /// <summary>
    /// Turns an <see cref="ActivityInstance.State"/> enum name into a readable
    /// label: underscores become spaces and a space is inserted between a
    /// lowercase letter and a following uppercase letter (e.g. Designer_draft ->
    /// "Designer draft", ActivityShell_Pending -> "Activity Shell Pending").
    /// </summary>
    public static string Humanize(ActivityInstance.State state)
    {
        var spaced = state.ToString().Replace('_', ' ');
        // Only a lowercase letter followed by an uppercase one gains a space, so runs of capitals
        // stay joined.
        spaced = Regex.Replace(spaced, "(?<=[a-z])(?=[A-Z])", " ");
        return spaced;
    }
}
