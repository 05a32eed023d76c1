using System;
using System.Linq;

using Telbevex.Base.Rel;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// What the team picker's own behaviour is when it has an empty list or has to
    /// filter one. Both of its callers go through this one picker, so an empty list
    /// falls to this one message here.
    /// </summary>
    public static class TeamPickerRules
    {
        /// <summary>Above this many teams the picker shows a filter.</summary>
        public const int SearchThreshold = 10;

        /// <summary>Rows the caller sizes the list by.</summary>
        public const int VisibleRows = 10;

        /// <summary>The radio choice that leaves the list empty.</summary>
        public const string NoneLabel = "No team";

        /// <summary>
        /// Shown beside a team the reader cannot tick again because it is already on the list.
        /// </summary>
        public const string AlreadyAdded = "already added";
        public const string MultiHint = "Tick one or more.";
        public const string SearchPlaceholder = "Search teams";
        /// <summary>
        /// The whole empty-list message for both callers, so it names where teams are enabled
        /// rather than leaving a blank list.
        /// </summary>
        public const string NoTeamsEnabled = "No teams are enabled on this project. Tick the teams you need in Configure Project, Teams tab.";

        /// <summary>
        /// Why the list could not be loaded, phrased for the picker itself. The caller
        /// passes its own plain reason, which is appended when there is one.
        /// </summary>
        public static string LoadFailed(string reason) =>
            !string.IsNullOrWhiteSpace(reason) ? $"The teams could not be loaded. {reason.Trim()}" : "The teams could not be loaded.";

        /// <summary>
        /// The filter is offered only when there is something to narrow.
        /// </summary>
        public static bool ShowSearch(int teamCount) => teamCount > SearchThreshold;

        /// <summary>
        /// Both window texts, from the same switch, so the title and the prompt on one
        /// picker never name two different contexts.
        /// </summary>
        public static string Title(Rel_ActivityRuleset_Teams.enRequiredActions context, bool multiSelect) =>
            context switch
            {
                Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion => multiSelect ? "Select execution teams" : "Select execution team",
                Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking => "Select sign-off teams",
                _ => multiSelect ? "Select teams" : "Select team"
            };

        /// <summary>
        /// Same switch arms as Title, so adding a context means adding it to both or the prompt
        /// falls to the generic wording. Sign-off has one wording because it does not depend on
        /// multiSelect.
        /// </summary>
        public static string Prompt(Rel_ActivityRuleset_Teams.enRequiredActions context, bool multiSelect) =>
            context switch
            {
                Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion => multiSelect ? "Which teams can raise this type?" : "Which team will do this work?",
                Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking => "Which teams check this work?",
                _ => multiSelect ? "Which teams?" : "Which team?"
            };

        /// <summary>The one hint the picker shows on its own. Null on the single picker, which needs none.</summary>
        public static string Hint(bool multiSelect) => multiSelect ? MultiHint : null;

        /// <summary>
        /// The filter, applied to the team name only. One filter for both pickers, so
        /// what the reader can type never depends on who is asking.
        /// </summary>
        public static bool Matches(string teamName, string query)
        {
            // An empty or blank query keeps every row, so the caption reads as the full count and
            // NoMatch is never reached.
            if (string.IsNullOrWhiteSpace(query))
            {
                return true;
            }
            // A null name becomes empty, so it matches only a blank query. Spaces around the query
            // are trimmed before comparing, e.g. " des " matches "Design".
            return (teamName ?? string.Empty).Contains(query.Trim(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Said once, above the list, whether it is narrowed or not.</summary>
        public static string CountCaption(int shown, int total, string query) =>
            string.IsNullOrWhiteSpace(query)
                ? (total == 1 ? "1 team" : $"{total} teams")
                : $"{shown} of {total}";

        /// <summary>Shown in place of the list when a filter cut all rows away.</summary>
        public static string NoMatch(string query) => "No team matches \"" + (query ?? string.Empty).Trim() + "\".";

        /// <summary>
        /// The message is split at its own first sentence rather than positionally. The
        /// reason travels second and by itself.
        /// </summary>
        public static (string Sentence, string Reason) SplitMessage(string message)
        {
            // Null or blank gives two empty parts, never a null the caller would have to check.
            if (string.IsNullOrWhiteSpace(message))
            {
                return (string.Empty, string.Empty);
            }

            var text = message.Trim();
            // Only a full stop followed by a space ends a sentence, so a full stop at the very end
            // leaves the whole text as the sentence. Ordinal keeps this the same under any
            // culture.
            var end = text.IndexOf(". ", StringComparison.Ordinal);
            // The full stop stays with the sentence and the space after it is dropped. For
            // example, "Failed. Timed out" becomes ("Failed.", "Timed out").
            return end < 0
                ? (text, string.Empty)
                : (text[..(end + 1)], text[(end + 2)..].Trim());
        }

        /// <summary>
        /// A pick with nothing ticked is not a pick at all.
        /// </summary>
        public static bool CanPick(int pickedCount) => pickedCount > 0;
    }
}
