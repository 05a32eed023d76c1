using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.DADids;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Search
{
    /// <summary>
    /// Pure, testable rules for unified search.
    /// </summary>
    public static class SearchResultRules
    {
        /// <summary>
        /// This must match the "3 characters" written in MinLengthMessage and EmptyHint, which are
        /// not built from it.
        /// </summary>
        public const int MinQueryLength = 3;

        /// <summary>
        /// Default cap on the number of results taken from a filtered set.
        /// </summary>
        public const int MaxResults = 200;

        public const string MinLengthMessage = "Type at least 3 characters then tap Search.";
        public const string SearchingMessage = "Searching…";

        /// <summary>
        /// Normalises user input into a valid query, or null when it cannot search.
        /// </summary>
        public static string NormaliseQuery(string raw) {
            string trimmed = (raw ?? string.Empty).Trim();
            // The trimmed length counts, so "  ab " is rejected and "abc " comes back as "abc".
            return trimmed.Length >= MinQueryLength ? trimmed : null;
        }

        /// <summary>
        /// A zero total names the query; any other count leaves it out.
        /// </summary>
        public static string StatusFor(int total, string query) =>
            total == 0 ? $"No results for “{query}”." : $"{total} result(s).";
        // Empty-state copy below is deliberately about the user's data rather than the app.
        public static string EmptyHeadline(bool hasSearched) =>
            hasSearched ? "No matches here" : "Search this team's work";

        public static string EmptyHint(bool hasSearched, bool canScanBarcode = false) => hasSearched
            ? (canScanBarcode
                ? "Try a different term, check another results group, or scan a barcode."
                : "Try a different term or check another results group.")
            : "Enter at least 3 characters and tap Search. Results group into activities and linked objects.";

        /// <summary>Group label for xobjects: DAD-sourced → "Components", everything else → "Objects".</summary>
        public static string ObjectsGroupLabel(bool isDadSource) => isDadSource ? "Components" : "Objects";

        /// <summary>
        /// The result group a DAD of the given type lands in: Component → Components,
        /// Connector → Cables, View → Saved layouts. Returns null for every other type.
        /// </summary>
        public static SearchResultGroup? GroupForDadType(int idType) => (DADids.Types)idType switch {
            DADids.Types.Component => SearchResultGroup.Components,
            DADids.Types.Connector => SearchResultGroup.Cables,
            DADids.Types.View => SearchResultGroup.SavedLayouts,
            _ => null,
        };

        /// <summary>
        /// The first <see cref="SearchResultGroup"/> in display order that has hits;
        /// Activities when every group is empty.
        /// </summary>
        public static SearchResultGroup FirstNonEmpty(int activities, int components, int cables, int savedLayouts) =>
            activities > 0 ? SearchResultGroup.Activities
            : components > 0 ? SearchResultGroup.Components
            : cables > 0 ? SearchResultGroup.Cables
            : savedLayouts > 0 ? SearchResultGroup.SavedLayouts
            : SearchResultGroup.Activities;

        /// <summary>
        /// Types to search for KEDGE-sourced objects: type 2 plus every thing type of the schema.
        /// </summary>
        public static IReadOnlyList<int> KedgeSearchTypeIds(KedgeSchema schema) {
            // Type 2 always comes first, and duplicates from the schema are skipped so each id
            // appears once.
            List<int> ids = new List<int> { 2 };
            foreach (ResolvedThingType t in schema.Things)
                if (!ids.Contains(t.A))
                    ids.Add(t.A);
            return ids;
        }

        /// <summary>
        /// Name contains-match over KEDGE-sourced objects, ordered by name then capped.
        /// </summary>
        public static List<Obj> FilterKedgeThings(IEnumerable<Obj> things, string query, int max = MaxResults) =>
            things.Where(o => o.D?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
                  .OrderBy(o => o.D, StringComparer.OrdinalIgnoreCase)
                  .Take(max)
                  .ToList();

        /// <summary>
        /// When the name is null the title falls back to the id, for example "Activity 42".
        /// </summary>
        public static string ActivityTitle(ActivityInstance a) => a.D ?? $"Activity {a.id}";
        public static string ObjectTitle(Obj o) => o.D ?? $"Object {o.id}";

        /// <summary>Subtitle for an activity row — its lifecycle state, human-readable.</summary>
        public static string ActivitySubtitle(ActivityInstance a) => ActivityInstance.GetStateDescription(a.C);

        /// <summary>
        /// Subtitle for a DAD-sourced object: its type string when present, else its location string.
        /// </summary>
        public static string DadObjectSubtitle(XObj x) =>
            string.IsNullOrEmpty(x.TypeString) ? (x.LocationString ?? string.Empty) : x.TypeString;

        /// <summary>Distinct-by-id preserving order — a combined/ranked list can repeat a hit.</summary>
        public static List<ActivityInstance> DistinctById(IEnumerable<ActivityInstance> hits) {
            HashSet<int> seen = new HashSet<int>();
            List<ActivityInstance> list = new List<ActivityInstance>();
            foreach (ActivityInstance a in hits)
                if (seen.Add(a.id))
                    list.Add(a);
            return list;
        }
    }
}
