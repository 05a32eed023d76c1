/*
 * Compose first normalises the stored sentence, then tries the compiled templates in a fixed order
 * and returns on the first hit. It builds the title from the captured actor, verb, team or
 * category, plus a scope word worked out from the counts it is given, so counts and ids written
 * inside the sentence are dropped. Templates with no actor group use the actor argument instead.
 * When the sentence is empty, the result comes from the comment, then from a state move, and
 * otherwise from a plain update line. The Regex instances are static and built once, and every
 * call reuses them.
 */
using System;
using System.Text.RegularExpressions;

namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>
    /// Turns the stored sentence of a change event into a short feed line and a <see cref="FeedEventKind"/>.
    /// <para>
    /// The sentence is matched against the writer's fixed templates (case-insensitive). When nothing matches,
    /// the kind is guessed from keywords and no title is given, so the caller falls back to the stored wording.
    /// </para>
    /// </summary>
    public static class FeedEventClassifier
    {
        // ---- templates of the stored sentences ------------------------------------------------------

        // A single batch row keeps the singular; an aggregate uses "N activities"
        // (" of 5 activities"). Both register, else an aggregate row would fall through and resurface
        // the bare comment.
        private const string Act = @"(?:1\s+activity|\d+\s+activities|activities)";

        /// <summary>
        /// The actor group is lazy, so with both anchors it takes the shortest prefix before " has
        /// " that lets the rest match. The verb group keeps its matched casing and is lowercased
        /// when the title is built.
        /// </summary>
        private static readonly Regex RxApproved            = new Regex(@"^(?<a>.+?) has (?<v>approved|accepted) " + Act + "$", Opts);
        private static readonly Regex RxUpdated             = new Regex(@"^(?<a>.+?) has updated " + Act + "$", Opts);
        private static readonly Regex RxStatusChanged       = new Regex(@"^(?<a>.+?) has changed the status of " + Act + "$", Opts);
        /// <summary>
        /// Only the two listed targets match, and the captured target is lowercased into the title.
        /// </summary>
        private static readonly Regex RxRejected            = new Regex(@"^(?<a>.+?) has rejected " + Act + " back to (?<t>the execution team|team members)$", Opts);
        /// <summary>
        /// Together with RxAssignedMemTo this covers both word orders, and both capture the member
        /// count n for MemberPhrase. The category sentence cannot match here, because this template
        /// must end in "team member(s)".
        /// </summary>
        private static readonly Regex RxAssignedActTo       = new Regex(@"^(?<a>.+?) has assigned " + Act + @" to (?<n>\d+) team member\(s\)$", Opts);
        private static readonly Regex RxAssignedMemTo       = new Regex(@"^(?<a>.+?) has assigned (?<n>\d+) team member\(s\) to " + Act + "$", Opts);
        private static readonly Regex RxRemovedMembers      = new Regex(@"^(?<a>.+?) has removed team members from " + Act + "$", Opts);
        private static readonly Regex RxRemovedAssign       = new Regex(@"^(?<a>.+?) has removed assignments from " + Act + "$", Opts);
        /// <summary>
        /// Capture c is greedy up to the last quote, so a category name that itself contains quotes
        /// is kept whole.
        /// </summary>
        private static readonly Regex RxSetCategory         = new Regex(@"^(?<a>.+?) has assigned " + Act + @" to User Category '(?<c>.+)'$", Opts);
        private static readonly Regex RxRemovedCats         = new Regex(@"^(?<a>.+?) has removed user category assignments from " + Act + "$", Opts);
        private static readonly Regex RxCatRemoved          = new Regex(@"^User Category assignment has been removed$", Opts);
        private static readonly Regex RxSetExecTeam         = new Regex(@"^(?<a>.+?) has set the execution team to '(?<t>.+)' for " + Act + "$", Opts);
        private static readonly Regex RxExecChanged         = new Regex(@"^Execution team changed to team #\d+$", Opts);
        private static readonly Regex RxCreated             = new Regex(@"^Activity created$", Opts);
        private static readonly Regex RxRecurring           = new Regex(@"^Next recurring activity has been generated$", Opts);
        private static readonly Regex RxAttachRemoved       = new Regex(@"^Attachment removed$", Opts);
        private static readonly Regex RxAssignedUserId      = new Regex(@"^Activity assigned to team member \(User \d+\)$", Opts);
        /// <summary>
        /// Only the numeric state id n is kept from the bracketed fragment. An activity name that
        /// contains a comma stops this template from matching, which leaves the sentence to
        /// GuessKind.
        /// </summary>
        private static readonly Regex RxAgentAdvanced       = new Regex(@"^Agent '(?<ag>.+?)' advanced the activity \([^,]+, to state (?<n>\d+)\)$", Opts);
        private static readonly Regex RxRejectedExec        = new Regex(@"^Rejected back to Execution Team$", Opts);
        private static readonly Regex RxRejectedTm          = new Regex(@"^Rejected back to Team Member\(s\)$", Opts);
        /// <summary>
        /// This is declared after the fields that use it, but as a constant it is fixed at compile
        /// time, so field initialisation order does not matter. CultureInvariant keeps the
        /// case-insensitive matching independent of the current culture.
        /// </summary>
        private const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;

        /// <summary>
        /// Builds the feed wording for one event (or a batch of events) from its stored sentence, comment and state move.
        /// </summary>
        public static FeedEventPresentation Compose(
            string systemComment, string comment,
            string stateBefore, string stateAfter, Func<int, string> stateName,
            string actor, int activityCount, int activityCountInScope, string activityName)
        {
            // "5 activities" for an aggregate, "it" for a single named activity, else "the activity".
            var scope = activityCount > 1 ? activityCount.ToString("N0") + " activities" : (activityCountInScope == 1 && !string.IsNullOrWhiteSpace(activityName) ? "it" : "the activity");

            // --- 1. system comment (the dominant case) --------------------------------------------
            var resolvedState = ResolveStateName(stateAfter, stateName);
            // --- Single-activity state move ---
            var stateMoveSentence = Base.ViewModels.ActivityDetails.ChangeLogSentence.StateMove(stateBefore, stateAfter, stateName, scope);
            // This is null when the sentence is blank or only a full stop, and that sends the call
            // to the empty-system-comment section below.
            var sc = Normalize(systemComment);
            if (sc != null)
            {
                // Each test assigns m before checking Success, so after a hit m holds that
                // template's groups. The templates are tried in the order written, and the first
                // hit returns.
                Match m;

                // approve / accept
                if ((m = RxApproved.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.Approval,
                        m.Groups["a"].Value + " " + m.Groups["v"].Value.ToLowerInvariant() + " " + scope);

                // status change
                if ((m = RxStatusChanged.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.StatusChange,
                        m.Groups["a"].Value + " " + (stateMoveSentence ?? (scope == "it" ? "changed its status" : "changed the status of " + scope)));

                // Rejections count as status changes. For example, "Ann has rejected 2 activities
                // back to Team Members" with activityCount 2 gives "Ann rejected 2 activities back
                // to team members".
                if ((m = RxRejected.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.StatusChange,
                        m.Groups["a"].Value + " rejected " + scope + " back to " + m.Groups["t"].Value.ToLowerInvariant());

                // assignment (both argument orders)
                if ((m = RxAssignedActTo.Match(sc)).Success || (m = RxAssignedMemTo.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.Assignment,
                        m.Groups["a"].Value + " assigned " + scope + " to " + MemberPhrase(m.Groups["n"].Value));

                // These two titles leave out the scope and name only the action.
                if ((m = RxRemovedMembers.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.Assignment, m.Groups["a"].Value + " removed team members");
                if ((m = RxRemovedAssign.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.Assignment, m.Groups["a"].Value + " removed assignments");

                // category
                if ((m = RxSetCategory.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.CategoryChange,
                        m.Groups["a"].Value + " set the user category to '" + m.Groups["c"].Value + "'");
                if ((m = RxRemovedCats.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.CategoryChange, m.Groups["a"].Value + " removed user category assignments");
                // This template and the later ones without an a group carry no actor, so the actor
                // argument leads the title.
                if (RxCatRemoved.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.CategoryChange, actor + " removed the user category assignment");

                // execution team
                if ((m = RxSetExecTeam.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.TeamChange,
                        m.Groups["a"].Value + " set the execution team to '" + m.Groups["t"].Value + "'");
                // The team number in the sentence is dropped from the title.
                if (RxExecChanged.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.TeamChange, actor + " changed the execution team");

                // created (a single activity), recurring generation, attachment removed
                if (RxCreated.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.Created,
                        scope == "it" ? actor + " created this activity" : actor + " created " + scope);
                if (RxRecurring.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.Created, actor + " generated the next recurring activity");
                // Removing an attachment is reported as an update, not as a kind of its own.
                if (RxAttachRemoved.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.Updated, actor + " removed an attachment");
                // The user id in the sentence is dropped, and the title says only "a team member".
                if (RxAssignedUserId.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.Assignment, actor + " assigned " + scope + " to a team member");

                // agent / rejection moves that still carry the "(ActivityName, to state N)" fragment
                if ((m = RxAgentAdvanced.Match(sc)).Success)
                {
                    var agent = m.Groups["ag"].Value;
                    // The state id from the sentence wins. If it does not resolve, the name of
                    // stateAfter is used, and if neither resolves the title says "advanced" with
                    // no target. For example, n = 4 with stateName(4) = "Done" and scope "it"
                    // gives "Bot moved it to Done".
                    var n = ResolveStateName(m.Groups["n"].Value, stateName) ?? resolvedState;
                    return new FeedEventPresentation(FeedEventKind.StatusChange,
                        n != null ? agent + " moved " + scope + " to " + n : agent + " advanced " + (scope == "it" ? "the activity" : scope));
                }
                if (RxRejectedExec.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.StatusChange,
                        actor + " rejected " + scope + " back to the execution team");
                if (RxRejectedTm.IsMatch(sc))
                    return new FeedEventPresentation(FeedEventKind.StatusChange,
                        actor + " rejected " + scope + " back to team members");

                // generic "<agent> has updated …" last
                if ((m = RxUpdated.Match(sc)).Success)
                    return new FeedEventPresentation(FeedEventKind.Updated, m.Groups["a"].Value + " updated " + scope);

                // Anything else: only a guessed kind, no title; the caller shows the stored sentence.
                return new FeedEventPresentation(GuessKind(sc), null);
            }

            // --- 2. empty system comment -------------------------------------------------------------
            if (!string.IsNullOrWhiteSpace(comment))
                return new FeedEventPresentation(FeedEventKind.Comment, null);

            // This is reached only with no system sentence and no comment. A move counts when
            // stateAfter is set and differs from stateBefore ignoring case. Without a StateMove
            // sentence the raw state id is shown, for example "Ann moved the activity to state 7".
            if (!string.IsNullOrWhiteSpace(stateAfter) && !string.Equals(stateAfter, stateBefore, StringComparison.OrdinalIgnoreCase))
                return new FeedEventPresentation(FeedEventKind.StatusChange,
                     stateMoveSentence != null
                        ? actor + " " + stateMoveSentence
                        : actor + " moved " + scope + " to state " + stateAfter);

            // With nothing else to report, the event is a plain update, for example "Ann updated 3
            // activities".
            return new FeedEventPresentation(FeedEventKind.Updated, actor + " updated " + scope);
        }

        // ---- fallback when nothing matched: neutral guess from keywords -----------------------------
        private static FeedEventKind GuessKind(string sentence)
        {
            // The substring tests ignore case and the first rule that hits wins, so the order sets
            // priority. "approval alert" is an Alert, and "category assigned" is a CategoryChange
            // rather than an Assignment.
            bool Has(string s) => sentence.Contains(s, StringComparison.OrdinalIgnoreCase);
            if (Has("alert") || Has("thing linked")) return FeedEventKind.Alert;
            if (Has("approv") || Has("accept"))      return FeedEventKind.Approval;
            if (Has("category"))                     return FeedEventKind.CategoryChange;
            if (Has("execution team") || Has("team changed")) return FeedEventKind.TeamChange;
            if (Has("assign"))                       return FeedEventKind.Assignment;
            // This rule comes after "assign", so a sentence containing both "assigned" and "state"
            // is classed as an Assignment.
            if (Has("status") || Has("state") || Has("moved to") || Has("advanced") || Has("reject")) return FeedEventKind.StatusChange;
            // The stem "creat" catches both "created" and "creation".
            if (Has("creat") || Has("generated") || Has("raised"))  return FeedEventKind.Created;
            if (Has("due date") || Has("updated") || Has("attachment")) return FeedEventKind.Updated;
            return FeedEventKind.Other;
        }

        /// <summary>
        /// The count is compared as text, so only exactly "1" is singular; "2" gives "2 team
        /// members".
        /// </summary>
        private static string MemberPhrase(string count) => count == "1" ? "a team member" : count + " team members";

        private static string? ResolveStateName(string? stateId, Func<int, string>? stateName)
        {
            // This returns null when there is no resolver, no id, or an id that is not an integer.
            // For example, "4" is looked up through stateName(4), but "open" is not.
            if (stateName == null || string.IsNullOrWhiteSpace(stateId) || !int.TryParse(stateId, out var id)) return null;
            var n = stateName(id);
            // A blank name counts as unresolved, so callers can fall back through ??.
            return string.IsNullOrWhiteSpace(n) ? null : n;
        }

        private static string? Normalize(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            // Line breaks become spaces, so a multi-line sentence can still meet the single-line
            // templates anchored with ^ and $.
            s = s.Replace('\r', ' ').Replace('\n', ' ').Trim();
            // Drop a single closing full stop so the templates match; an ellipsis-like ".." is kept.
            if (s.EndsWith(".", StringComparison.Ordinal) && !s.EndsWith("..", StringComparison.Ordinal))
                s = s[..^1].TrimEnd();
            // A sentence that was only "." is empty by now and is reported as null.
            return s.Length == 0 ? null : s;
        }

    }
}
