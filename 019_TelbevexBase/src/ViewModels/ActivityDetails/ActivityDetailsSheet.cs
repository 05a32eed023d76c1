/*
 * Builds an immutable summary of one activity for a details view. The summary holds the id, the
 * type name and path, the verb, a "raised" line and a link. Build collects these from the
 * instance, an optional ruleset and optional creation events. RaisedLineFrom picks the earliest
 * creation event and formats its date with an optional user name.
 */
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telbevex.Base.ViewModels.ActivityDetails;

public sealed record ActivityDetailsSheet(
    int Reference,
    string TypeName,
    string? TypePath,
    string? Verb,
    string? RaisedLine,
    string Link)
{
    /// <summary>
    /// Prefers the path when it has text and otherwise falls back to the plain type name.
    /// </summary>
    public string TypeText => string.IsNullOrEmpty(TypePath) ? TypeName : TypePath!;

    public static ActivityDetailsSheet Build(
        ActivityInstance        ai,
        ActivityRuleset?        ar,
        int                     projectId,
        IEnumerable<UserDrivenEvent>?  events = null,
        Func<int, string?>?     nameFor = null,
        string?                 typePath = null)
    {
        string? verb = null;
        // A throwing Verb getter is swallowed, so a broken ruleset still yields a sheet without a
        // verb.
        try { verb = ar?.Verb; } catch { /* keep null */ }
        // Blank verbs are normalised to null so the view can treat "no verb" with a single check.
        if (string.IsNullOrWhiteSpace(verb))
            verb = null;

        return new ActivityDetailsSheet(
            ai.id,
            ar?.D ?? string.Empty,
            string.IsNullOrWhiteSpace(typePath) ? null : typePath,
            verb,
            RaisedLineFrom(events, nameFor),
            AELink.ForActivity(projectId, ai.id));
    }

    public static string? RaisedLineFrom(IEnumerable<UserDrivenEvent>? events, Func<int, string?>? nameFor)
    {
        // Takes the earliest ActivityCreated event by modification ticks; null events or no match
        // give a null line.
        var raise = events == null
            ? null
            : events.Where(e => e.E == UserDrivenEvent.Category.ActivityCreated)
                    .OrderBy(e => e.DateLastModifiedTicks)
                    .FirstOrDefault();
        if (raise == null)
            return null;

        var date = raise.DateLastModified.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
        var name = nameFor?.Invoke(raise.UserTelbevex_id);
        // For example, "3 March 2024 · <name>" when the resolver returns a name, or just the date
        // when it is null or blank.
        return string.IsNullOrWhiteSpace(name) ? date : date + " · " + name;
    }
}
