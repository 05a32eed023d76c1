using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telbevex.Base.ViewModels.Search
{
    /// <summary>
    /// One search call returns a bounded slice of the results: a per-request cap
    /// (<see cref="RequestCap"/>) can cut an over-capacity query, so the client surfaces
    /// that cut explicitly instead of letting it read as "nothing else matched". Group totals
    /// stay exact while each group shows at most <see cref="PerGroupCap"/> rows.
    /// These are pure rules with no network dependency.
    /// </summary>
    public static class QuickSearchCapRules
    {
        /// <summary>Per-group display cap. Every group's total stays exact; its rows show at most this many.</summary>
        public const int PerGroupCap = 100;

        /// <summary>
        /// The per-request cap: any search call returns at most this many rows, so a result of
        /// this size may not be the complete set. The client treats seeing it as "there may be more"
        /// and prompts the user to narrow.
        /// </summary>
        public const int RequestCap = 2000;

        /// <summary>Reports the group's full count in <paramref name="found"/> and returns at most its first <see cref="PerGroupCap"/> rows.</summary>
        public static List<T> TakeGroup<T>(IEnumerable<T> groupHits, out int found) {
            // A null group is treated as empty, giving found 0 and an empty list.
            List<T> all = (groupHits ?? Enumerable.Empty<T>()).ToList();
            found = all.Count;
            // With 250 hits found is 250 and 100 rows are returned.
            return all.Take(PerGroupCap).ToList();
        }

        /// <summary>
        /// True when the search call returned its full per-request cap, meaning the search may
        /// have stopped short of the whole matching set.
        /// </summary>
        public static bool SearchStoppedAtCap(int returned) => returned >= RequestCap;

        /// <summary>
        /// Status line for a finished search: timing, counts, and whether the results were cut.
        /// </summary>
        public static string StatusLine(string query, long ms, int shown, int found, string noun, bool searchStoppedAtCap) {
            string head = $"Search query for '{query}' took {ms} ms and";

            // Case 1: rows were hidden per group. For example found 2,000 with the cap hit and 100
            // shown reads "found 2,000 or more … The first 100 are shown".
            if (found > shown) return $"{head} found {N(found)}{(searchStoppedAtCap ? " or more" : "")} {noun}. The first {N(shown)} are shown; narrow the search to see the rest.";
            // Case 2: every found row is shown, but the request itself hit the cap.
            if (searchStoppedAtCap) return $"{head} returned {N(shown)} {noun}. The search stopped at {N(RequestCap)} objects, so there may be more; narrow the search.";
            return $"{head} returned {N(shown)} {noun}.";
        }

        /// <summary>
        /// Invariant culture gives "2,000" whatever the device locale.
        /// </summary>
        private static string N(int n) => n.ToString("N0", CultureInfo.InvariantCulture);
    }
}
