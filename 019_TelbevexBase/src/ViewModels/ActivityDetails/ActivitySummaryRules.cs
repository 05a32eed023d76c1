using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// The rules behind the activity summary: the execution team, the latest comment, the recurrence
/// line, and the custom title of an Ad hoc activity (who may edit it, how the name reads, and
/// what must happen to other unsaved changes before a rename).
/// </summary>
public static class ActivitySummaryRules
{
    /// <summary>What to do with the page's other unsaved changes before a rename is written.</summary>
    public enum AdhocApplyStep
    {
        Proceed,
        ConfirmDiscardingUnsavedChanges,
        SavePageChanges
    }

    /// <summary>The latest user comment: its first line, who wrote it, when, and the whole text.</summary>
    public sealed record CommentSummary(string Line, string Author, string DateText, string FullText);

    /// <summary>The recurrence line of a recurring activity, and which occurrence this one is.</summary>
    public sealed record RecurrenceSummary(string Description, string Sequence);

    /// <summary>The team assigned for completion; with several, the last one. Null when none.</summary>
    public static Team ExecutionTeam(ActivityInstance ai)
    {
        Team exec = null;
        if (ai?.Assignments == null) return exec;
        foreach (var aap in ai.Assignments)
        {
            if (aap?.Assignment != null && aap.Assignment.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion && aap.Parent is Team team)
                exec = team;
        }
        return exec;
    }

    /// <summary>
    /// Project control may always edit the title; a team leader only while signed in with the
    /// activity's execution team. Nobody else may.
    /// </summary>
    public static bool CanEditAdhocName(TelbevexRoles role, int sessionTeamAeId, Team executionTeam) => role switch
    {
        TelbevexRoles.PC or TelbevexRoles.PCA => true,
        TelbevexRoles.TL or TelbevexRoles.TLA => executionTeam != null && executionTeam.id == sessionTeamAeId,
        _ => false
    };

    /// <summary>
    /// Without a way to save the page the user must agree to lose other changes; with one, pending
    /// changes are saved first, and with none the rename goes ahead.
    /// </summary>
    public static AdhocApplyStep AdhocApplyFirstStep(bool canSave, bool hasUnsavedChanges)
    {
        if (!canSave) return AdhocApplyStep.ConfirmDiscardingUnsavedChanges;
        return hasUnsavedChanges ? AdhocApplyStep.SavePageChanges : AdhocApplyStep.Proceed;
    }

    public static bool IsAdhoc(ActivityRuleset ar) => ar != null && ar.B == ActivityRuleset.Category.AdHoc;

    /// <summary>The stored custom title; "" when there is none.</summary>
    public static string StoredCustomDescription(ActivityInstance ai) =>
        ai?.GetSystemDataRec((int)ActivityInstance.SysAttIdx.CustomDescription)?.vString() ?? string.Empty;

    /// <summary>The record holds "exclude tag"; a missing record or value counts as including it.</summary>
    public static bool StoredIncludeTag(ActivityInstance ai)
    {
        var rec = ai?.GetSystemDataRec((int)ActivityInstance.SysAttIdx.CustomExcludeTag);
        return rec?.v == null || !rec.vBoolean();
    }

    /// <summary>
    /// The name the activity gets: the verb, the linked object's name when the tag is included,
    /// then the custom title. For example "Check", tag "Pump 4", "east side" gives
    /// "Check: Pump 4 east side".
    /// </summary>
    public static string AdhocNamePreview(string verb, bool includeTag, string tagName, string customDescription) =>
        ActivityInstance.GetAdhocName(verb, includeTag ? tagName : null, customDescription);

    /// <summary>The name to store from the preview: without surrounding blanks, never null.</summary>
    public static string ResolveAdhocName(string preview) => (preview ?? string.Empty).Trim();

    /// <summary>
    /// The most recent event that carries a user comment, or null. The author is looked up by id,
    /// falling back to the name stored on the event.
    /// </summary>
    public static CommentSummary LastComment(IEnumerable<UserDrivenEvent> events, Func<int, string> usernameForId)
    {
        var last = events?
            .Where(e => e != null && !string.IsNullOrWhiteSpace(e.UserComment))
            .OrderBy(e => e.DateLastModifiedTicks)
            .LastOrDefault();
        if (last == null) return null;

        string text = last.UserComment.Trim();
        string line = text.Split('\n')[0].TrimEnd('\r');
        string author = usernameForId?.Invoke(last.UserTelbevex_id);
        if (string.IsNullOrWhiteSpace(author)) author = last.User ?? string.Empty;
        return new CommentSummary(line, author, last.Date, text);
    }

    /// <summary>
    /// "This is a recurring activity that recurs 'Weekly'." while the series runs (with a second
    /// line when the next occurrence is unknown), or that it has been completed. Null without an
    /// activity or ruleset.
    /// </summary>
    public static RecurrenceSummary Recurrence(ActivityInstance ai, ActivityRuleset ar)
    {
        if (ai == null || ar == null) return null;

        string intervalName = (ActivityRuleset.RecurringIntervals)ar.RecurringInterval switch
        {
            ActivityRuleset.RecurringIntervals.Daily => "Daily",
            ActivityRuleset.RecurringIntervals.Weekly => "Weekly",
            ActivityRuleset.RecurringIntervals.Fortnightly => "Fortnightly",
            ActivityRuleset.RecurringIntervals.Monthly => "Monthly",
            ActivityRuleset.RecurringIntervals.Bimonthly => "Bi-monthly",
            ActivityRuleset.RecurringIntervals.Quarterly => "Quarterly",
            ActivityRuleset.RecurringIntervals.Biannually => "Bi-annually",
            ActivityRuleset.RecurringIntervals.Annually => "Annually",
            ActivityRuleset.RecurringIntervals.Biennially => "Biennially",
            _ => "unknown"
        };

        string description;
        if (ai.GetSystemDataRec((int)ActivityInstance.SysAttIdx.IsRecurring)?.vBoolean() == true)
        {
            description = "This is a recurring activity that recurs '" + intervalName + "'.";
            if (ai.GetSystemDataRec((int)ActivityInstance.SysAttIdx.RecurringDueDate)?.vDate() == null)
                description += Environment.NewLine + "There has been a problem determining when this activity is next scheduled to occur";
        }
        else
        {
            description = "This is a '" + intervalName + "' recurring activity that has been completed.";
        }

        return new RecurrenceSummary(description, ai.GetSystemDataRec((int)ActivityInstance.SysAttIdx.RecurringInstance)?.vString() ?? string.Empty);
    }
}
