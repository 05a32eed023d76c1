using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Telbevex.Base.DataResults;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The shape of the "Team members…" read-only popup, pulled out of the window so the
    /// grouping, ordering, deduplication and the "never signed in" wording can be tested.
    /// </summary>
    /// <remarks>
    /// The data is the <c>spProjectUserReport</c> rows, each carrying both the person and
    /// the team.
    /// </remarks>
    public static class TeamMembersRules
    {
        /// <summary>The window title and the button that opens it.</summary>
        public const string WindowTitle = "Team members";
        public const string ButtonLabel = "Team members…";

        /// <summary>
        /// One short read-only paragraph above the list.
        /// </summary>
        public const string Intro = "Who is in each team on this project, and their role. To change who is in a team, ask your Project Administrator.";

        /// <summary>
        /// Said in place of the list when the project has no team members in it.
        /// </summary>
        public const string Empty = "No team on this project has members yet.";

        /// <summary>
        /// Groups the rows by team, teams in name order, ignoring case.
        ///
        /// Two things are deliberate:
        ///   • a person with more than one row in the same team is listed once; the same
        ///     person in two DIFFERENT teams is still shown in both;
        ///   • the team name is the grouping key and NOTHING else - two teams that only share a
        ///     name show as one heading with both memberships.
        /// </summary>
        public static List<TeamGroup> Groups(IEnumerable<spProjectUserReport_Row> teamRows)
        {
            // Blank team names fall under the "No team" heading. Grouping and ordering both ignore
            // case, so the heading keeps the spelling of the first row in the group.
            return (teamRows ?? Enumerable.Empty<spProjectUserReport_Row>())
                .Where(r => r != null)
                .GroupBy(r => Clean(r.Team, "No team"), StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => new TeamGroup(
                    g.Key,
                    g

                     // One row per PERSON: the same person's name and address are not worth
                     // listing more than once in a team.
                     .GroupBy(r => (Name: Clean(r.d, string.Empty), Email: Clean(r.Email, string.Empty)))
                     .Select(p => p.First())
                     .OrderBy(r => Clean(r.d, string.Empty), StringComparer.OrdinalIgnoreCase)
                     .Select(ToMember)
                    .ToList()))
                .ToList();
        }

        /// <summary>
        /// "4 people in 2 teams", or the empty wording when there is nobody - never a bare
        /// "0 people".
        /// </summary>
        public static string CountLine(IReadOnlyCollection<TeamGroup> groups)
        {
            // Throws when groups is null. Members counts each person once per team, so someone in
            // two teams counts twice.
            var people = groups.Sum(g => g.Members.Count);
            if (people == 0)
            {
                return Empty;
            }

            // Only reached when people is above zero. Groups never holds an empty team, so every
            // team counted here has someone in it.
            var teams = groups.Count;
            return (people == 1 ? "1 person" : $"{people} people")
                + " in " + (teams == 1 ? "1 team" : $"{teams} teams");
        }

        /// <summary>
        /// How the last sign-in reads: a date to the day, or, when the member has never
        /// logged in, a plain sentence rather than an empty cell.
        /// </summary>
        public static string LastSignedInText(DateTime? when) =>
            when is null ? "never signed in" : "signed in " + when.Value.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// Status and role may be empty strings but never null.
        /// </summary>
        private static Member ToMember(spProjectUserReport_Row r) =>
            new(
                Name: Clean(r.d, "(no name)"),
                Role: Clean(r.Role, string.Empty),
                Status: Clean(r.Status, string.Empty),
                LastSignedIn: LastSignedInText(r.LastLoggedIn));

        /// <summary>
        /// Trimming here means names with extra spaces group, sort and show as one value.
        /// </summary>
        private static string Clean(string s, string fallback) =>
            string.IsNullOrWhiteSpace(s) ? fallback : s.Trim();

        /// <summary>One team heading and the people in it. Heading reads as the team name and its count, e.g. "Design (3)".</summary>
        public sealed record TeamGroup(string Team, IReadOnlyList<Member> Members)
        {
            /// <summary>
            /// For example, "Design (3)". The count is of people after duplicates are removed, not
            /// of rows.
            /// </summary>
            public string Heading => $"{Team} ({Members.Count})";
        }

        /// <summary>One line in a team's block: who they are and what they are there to do.</summary>
        public sealed record Member(string Name, string Role, string Status, string LastSignedIn);
    }
}
