using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.ActivityInstance;
using static Telbevex.Base.Objects.UserDrivenEvent;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// The wording the activity change log shows for a receipt.
///
/// Two inputs feed it. <c>UserDrivenEvent.category</c> is what the edit <b>did</b>.
/// <c>UserDrivenEvent.comment</c> is the sentence written with it. A comment that
/// matches one of the known fixed sentences is reworded from that sentence alone.
/// </summary>
public static class ChangeLogSentence
{
    /// <summary>
    /// Matches the object phrase in every fixed sentence: "1 activity", a count with "activities",
    /// or bare "activities". The singular form is tied to the digit 1, so "2 activity" does not
    /// match.
    /// </summary>
    private const string Act = @"(?:1\s+activity|\d+\s+activities|activities)";
    private const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;

    /// <summary>
    /// The wording for a receipt: a known sentence first, then the kind of edit,
    /// then a state change, the comment itself, added files, a user comment, and
    /// finally a plain "updated".
    /// </summary>
    public static ChangeLogWording Compose(string systemComment,
                                           Category category, bool hasUserComment,
                                           int fileCount, bool isStateChange)
    {
        var sentence = Normalize(systemComment);
        if (sentence != null)
        {
            // Order matters: the first pattern that matches wins, and the wording it gives
            // replaces the comment entirely, with no trailing words.
            foreach (var (rx, render) in Vocabulary)
            {
                var m = rx.Match(sentence);
                if (m.Success) return new ChangeLogWording(render(m), "");
            }
        }

        // The raw comment is still kept as the trailing words when no fixed sentence matched, so a
        // category or state wording shows it alongside.
        var words = systemComment?.Trim() ?? "";
        var byCategory = ForCategory(category);
        if (byCategory != null)
            return new ChangeLogWording(byCategory, words);

        // Already named as a state change by whoever asked.
        if (isStateChange) return new ChangeLogWording("changed the status", words);

        // A comment that is not a known sentence is shown as it stands, with an empty verb, ahead
        // of file counts and user comments.
        if (words.Length > 0) return new ChangeLogWording("", words);

        // For example, 3 files gives "added 3 files"; only exactly 1 takes the singular.
        if (fileCount > 0)
            return new ChangeLogWording(fileCount == 1 ? "added a file" : $"added {fileCount} files", "");

        if (hasUserComment) return new ChangeLogWording("commented", "");

        return new ChangeLogWording("updated this activity", "");
    }

    /// <summary>
    /// The sentence for a move between two workflow states, keyed off the state
    /// moved to. Null when the states are equal or the target state has no wording.
    /// </summary>
    public static string ForTransition(int stateBefore, int stateAfter, string obj = "it")
    {
        // Equal states are no move at all, even where the target state has wording.
        if (stateBefore == stateAfter) return null;
        return (State)stateAfter switch
        {
            State.PC_AllocatedTo_TL => $"assigned {obj} to a team",
            State.TL_AssignedTo_TM => $"assigned {obj} to team members",
            State.TM_DoneAndAwaitingCheckBy_TL => $"submitted {obj} for checking",
            State.TM_FlaggedFor_TL => $"flagged {obj} to the team leader",
            State.TL_EscalatedTo_PC => $"escalated {obj} to Project Control",
            State.FailedAndFlagged_TL => $"rejected {obj} back to the execution team",
            State.TL_FailedAndReturnedTo_TM => $"returned {obj} to team members",
            State.TL_ExecutionTeamApprovedNeedsCheckingTeams => $"approved {obj} for sign-off",
            State.PC_NeedsFinalApproval => $"sent {obj} for final approval",
            State.PC_Accepted => $"gave {obj} final approval",
            State.NeedsToBeReviewedAgain_TL => $"marked {obj} for review again",
            State.ToBeDeleted => $"marked {obj} for deletion",
            _ => null,
        };
    }

    /// <summary>
    /// The single wording for a move between two workflow states, as recorded in a
    /// receipt. A move onto a named bucket that differs (case-insensitively) from the
    /// bucket it left is said as a move to that bucket; otherwise the transition's own
    /// sentence is used, and failing that a plain status change where the target has
    /// a bucket.
    /// </summary>
    /// <param name="stateBefore">The receipt's state before, as text.</param>
    /// <param name="stateAfter">The receipt's state after, as text.</param>
    /// <param name="bucketName">The customer's name for a state; <c>null</c> or blank
    /// where there is none.</param>
    /// <param name="obj">The noun: activity details speaks of <c>it</c>; a log speaks
    /// of <c>1 activity</c>.</param>
    public static string StateMove(string stateBefore, string stateAfter,
                                   Func<int, string> bucketName, string obj = "it")
    {
        // An unreadable or non-positive target means nothing can be said. An unreadable before
        // state still allows a bucket wording, since the move then counts as leaving no bucket.
        if (!TryState(stateAfter, out var after)) return null;
        bool sameBefore = TryState(stateBefore, out var before);
        if (sameBefore && before == after) return null;

        var stateBucket = Bucket(after, bucketName);
        string beforeBucket = sameBefore ? Bucket(before, bucketName) : null;

        // A null before bucket never equals a named target bucket, so a move from an unknown or
        // unbucketed state onto a bucket always reads "moved ... to".
        if (stateBucket != null
            && !string.Equals(beforeBucket, stateBucket, StringComparison.OrdinalIgnoreCase))
            return $"moved {obj} to {stateBucket}";

        // The transition sentence needs both states as numbers; with only the target known it is
        // skipped.
        if (sameBefore)
        {
            var sentence = ForTransition(before, after, obj);
            if (sentence != null) return sentence;
        }
        // For example, obj "it" gives "changed its status", while obj "1 activity" gives "changed
        // the status of 1 activity". Where the target has no bucket the result is null.
        return stateBucket != null
            ? obj == "it" ? "changed its status" : $"changed the status of {obj}"
            : null;
    }

    private static bool TryState(string s, out int state)
    {
        state = 0;
        if (string.IsNullOrWhiteSpace(s)) return false;
        // Zero and negative numbers are read as "no state", not as state 0.
        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out state))
            return state > 0;
        // A whole number written with a fraction is still a state; anything else is noise.
        if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            && d > 0 && d == Math.Floor(d) && d <= int.MaxValue)
        {
            // The check against int.MaxValue keeps this cast in range; for example "7.0" becomes
            // state 7.
            state = (int)d;
            return true;
        }
        return false;
    }

    private static string Bucket(int state, Func<int, string> bucketName)
    {
        if (bucketName == null) return null;
        var name = bucketName(state);
        // A blank customer name counts the same as having none, so every caller can test for null
        // only.
        return string.IsNullOrWhiteSpace(name) ? null : name;
    }

    /// <summary>
    /// The count is compared as text, so "01" would not be read as one.
    /// </summary>
    private static string Members(string count) => count == "1" ? "a team member" : $"{count} team members";

    /// <returns>The wording for the kind of edit, or <c>null</c> when the kind gives none.</returns>
    private static string ForCategory(Category category)
    {
        return category switch
        {
            Category.ActivityAlertCleared => "acknowledged the alert",
            Category.RecurringActivityGenerated => "generated the next recurring activity",
            Category.ActivityLinkedToObject => "linked this activity",
            Category.ActivityUnlinkedFromObject => "unlinked this activity",
            Category.DueDateChanged => "changed the due date",
            Category.UserRenamed => "renamed this activity",
            Category.ActivityCreated => "created this activity",
            Category.UserDeletedFileFromUde => "removed an attachment",
            Category.AssignExecutionTeam => "assigned the execution team",
            Category.RemoveExecutionTeam => "removed the execution team",
            Category.ModifyAssignedTeamMembers => "changed the assigned team members",
            Category.ModifyAssignedUserCategory => "changed the user category",
            Category.ActivitySignOffTeamsResync => "changed the sign-off teams",
            Category.ActivityExecutionTeamsResync => "changed the execution teams",
            Category.PivotTreeCreated => "created this pivot tree",
            Category.PivotTreeEdited => "edited this pivot tree",
            Category.PivotTreeDeleted => "deleted this pivot tree",
            Category.ActivityRulesetCreated => "created this type of activity",
            Category.ActivityRulesetEdited => "edited this type of activity",
            Category.ActivityRulesetDeleted => "deleted this type of activity",
            Category.ActivityRulesetRan => "ran this type of activity",
            _ => null,
        };
    }

    private static string Normalize(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Replace('\r', ' ').Replace('\n', ' ').Trim();
        // A single trailing full stop is dropped so sentences match with or without it. An
        // ellipsis is left whole, so it will not match the anchored patterns.
        if (s.EndsWith(".", StringComparison.Ordinal) && !s.EndsWith("..", StringComparison.Ordinal))
            s = s[..^1].TrimEnd();
        return s.Length == 0 ? null : s;
    }

    /// <summary>
    /// The known fixed sentences, matched whole and case-insensitively, each with
    /// the wording it is shown as. The part before <c>"has "</c> is the author's name.
    /// </summary>
    private static readonly (Regex rx, Func<Match, string> render)[] Vocabulary =
    {
        (new Regex($@"^.+? has (?<v>approved|accepted) {Act}$", Opts),
            m => m.Groups["v"].Value.ToLowerInvariant()),
        (new Regex($@"^.+? has updated {Act}$", Opts),
            _ => "updated this activity"),
        (new Regex($@"^.+? has changed the status of {Act}$", Opts),
            _ => "changed the status"),
        (new Regex($@"^.+? has rejected {Act} back to (?<t>the execution team|team members)$", Opts),
            m => "rejected it back to " + m.Groups["t"].Value.ToLowerInvariant()),
        (new Regex(@"^Rejected back to Execution Team$", Opts),
            _ => "rejected it back to the execution team"),
        (new Regex(@"^Rejected back to Team Member\(s\)$", Opts),
            _ => "rejected it back to team members"),
        (new Regex(@"^.+? has raised a new activity$", Opts),
            _ => "raised this activity"),
        (new Regex(@"^Activity created$", Opts),
            _ => "created this activity"),
        (new Regex(@"^Next recurring activity has been generated$", Opts),
            _ => "generated the next recurring activity"),
        (new Regex(@"^Attachment removed$", Opts),
            _ => "removed an attachment"),
        (new Regex($@"^.+? has assigned {Act} to (?<n>\d+) team member\(s\)$", Opts),
            m => $"assigned it to {Members(m.Groups["n"].Value)}"),
        (new Regex($@"^.+? has assigned (?<n>\d+) team member\(s\) to {Act}$", Opts),
            m => $"assigned it to {Members(m.Groups["n"].Value)}"),
        (new Regex($@"^.+? has removed team members from {Act}$", Opts),
            _ => "removed team members"),
        (new Regex($@"^.+? has removed assignments from {Act}$", Opts),
            _ => "removed assignments"),
        (new Regex($@"^.+? has assigned {Act} to User Category '(?<c>.+)'$", Opts),
            m => $"set the user category to '{m.Groups["c"].Value}'"),
        (new Regex($@"^.+? has removed user category assignments from {Act}$", Opts),
            _ => "removed the user category"),
        (new Regex(@"^User Category assignment has been removed$", Opts),
            _ => "removed the user category"),
        (new Regex($@"^.+? has set the execution team to '(?<t>.+)' for {Act}$", Opts),
            m => $"set the execution team to '{m.Groups["t"].Value}'"),
    };
}

/// <summary>
/// One change-log line in two parts: the verb phrase after the user's name ("changed the status")
/// and the detail shown under it. Either may be empty.
/// </summary>
public sealed record ChangeLogWording(string Action, string Detail);
