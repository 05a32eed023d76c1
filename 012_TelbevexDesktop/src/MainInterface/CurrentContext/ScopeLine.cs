using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects.PivotTree;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.MainInterface.CurrentContext
{
    /// <summary>
    /// The scope bar's sentence in its clauses: what the filter shows, which states, and where
    /// (the folders); each clause tells whether it is narrower than the unrestricted default.
    /// </summary>
    public sealed class ScopeLine
    {
        public string What { get; private init; }
        public bool WhatNarrowed { get; private init; }
        public string States { get; private init; }
        public bool StatesNarrowed { get; private init; }
        public string Where { get; private init; }
        public bool WhereNarrowed { get; private init; }
        public bool IsNarrowed => WhatNarrowed || StatesNarrowed || WhereNarrowed;
        /// <summary>For example "Showing activities with an active alert, open and late, in Design".</summary>
        public string Text => $"Showing {What}{(StatesNarrowed ? ", " + States + "," : "")} in {Where}";

        /// <summary>
        /// Null statuses mean the states are unknown, so no states clause is named; an empty folder
        /// list means the whole project (or team).
        /// </summary>
        public static ScopeLine For(PivotTreeFilter filter, IReadOnlyCollection<ActivityStateForAppScope> statuses, IReadOnlyList<string> folders, bool isTeam)
        {
            bool whatNarrowed = filter != null && filter.Category != PivotTreeFilter.Categories.All;
            string what = "all activities";
            if (whatNarrowed)
            {
                string caption = filter.GetCaption();
                what = caption.Length > 0 ? char.ToLowerInvariant(caption[0]) + caption.Substring(1) : caption;
            }

            bool statesNarrowed = statuses != null && statuses.Count > 0 && filter != null
                                  && !PivotTreeFilter.StatesAreDefault(statuses, filter.VisibleActivityStates);
            string states = "";
            if (statesNarrowed)
            {
                var visible = new HashSet<int>((filter.VisibleActivityStates ?? new List<int>()).Where(s => s > 0));
                var names = statuses.Where(g => (g.included_states ?? new List<int>()).Any(visible.Contains))
                                    .Select(g => g.short_name?.ToLowerInvariant())
                                    .Where(n => !string.IsNullOrEmpty(n)).ToList();
                states = names.Count == 0 ? "no states" : SignoffSyncText.JoinNames(names);
            }

            bool whereNarrowed = folders != null && folders.Count > 0;
            string where = !whereNarrowed ? (isTeam ? "the whole team" : "the whole project")
                         : folders.Count > SavedScope_VM.MaxNamedFolders ? $"{folders.Count} folders"
                         : string.Join(", ", folders);

            return new ScopeLine
            {
                What = what, WhatNarrowed = whatNarrowed,
                States = states, StatesNarrowed = statesNarrowed,
                Where = where, WhereNarrowed = whereNarrowed,
            };
        }
    }
}
