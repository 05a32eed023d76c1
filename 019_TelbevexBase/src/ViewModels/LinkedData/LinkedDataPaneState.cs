/*
 * Decides which sub-tabs of a linked-data sheet are shown and which one is selected. A caller
 * fills LinkedDataPaneState with per-tab emptiness flags. VisibleTabs filters the fixed strip
 * order through IsVisible and an optional exclusion list, and ResolveSelection picks the tab to
 * show from that filtered list. Children and Connections also depend on the wrapped object itself,
 * not only on the flags.
 */
namespace Telbevex.Base.ViewModels.LinkedData
    {


    /// <summary>
    /// Each flag is true when the matching tab has nothing to show, except HasGeo, which is true
    /// when there is something to show.
    /// </summary>
    public sealed record LinkedDataPaneState(
        bool DataEmpty,
        bool FilesEmpty,
        bool RelationsEmpty,
        bool ActivitiesEmpty,
        bool ChildrenEmpty,
        bool ConnectionsEmpty,
        bool HasGeo);


    public static class LinkedDataSheetRules
        {


        /// <summary>
        /// Tabs are always shown in this order, because VisibleTabs filters this list rather than
        /// sorting it.
        /// </summary>
        public static readonly IReadOnlyList<LinkedDataSubTab> StripOrder =
            new[] {LinkedDataSubTab.Summary, LinkedDataSubTab.Data, LinkedDataSubTab.Files,
                   LinkedDataSubTab.Relations, LinkedDataSubTab.Activities,
                   LinkedDataSubTab.Children, LinkedDataSubTab.Connections, LinkedDataSubTab.Geo};

        public static string Title(LinkedDataSubTab tab) => tab switch
            {
            LinkedDataSubTab.Summary => "Summary",
            LinkedDataSubTab.Data => "Data",
            LinkedDataSubTab.Files => "Files",
            LinkedDataSubTab.Relations => "Relations",
            LinkedDataSubTab.Activities => "Activities",
            LinkedDataSubTab.Children => "Children",
            LinkedDataSubTab.Connections => "Connections",
            LinkedDataSubTab.Geo => "Geo",
            _ => tab.ToString()
            };

        /// <summary>
        /// A null wrapper or null object gives false; otherwise both B and C must match.
        /// </summary>
        public static bool OffersChildren(Base.CompositeObjects.DadObjectWrapper? sw)
            {
            var o = sw?.Obj;
            return o != null && o.B == 14 && o.C == 1819;
            }

        /// <summary>
        /// A null Block or Wiring makes its comparison false, so it counts as empty.
        /// </summary>
        public static bool OffersConnections(Base.CompositeObjects.DadObjectWrapper? sw)
            => sw != null && ((sw.Block?.Count > 0) || (sw.Wiring?.Count > 0));

        /// <summary>
        /// Summary is always visible, so the visible list can only be empty when Summary is
        /// excluded.
        /// </summary>
        public static bool IsVisible(LinkedDataSubTab tab, Base.CompositeObjects.DadObjectWrapper? sw, LinkedDataPaneState state) => tab switch
            {
            LinkedDataSubTab.Summary => true,
            LinkedDataSubTab.Data => !state.DataEmpty,
            LinkedDataSubTab.Files => !state.FilesEmpty,
            LinkedDataSubTab.Relations => !state.RelationsEmpty,
            LinkedDataSubTab.Activities => !state.ActivitiesEmpty,
            LinkedDataSubTab.Children => OffersChildren(sw) && !state.ChildrenEmpty,
            LinkedDataSubTab.Connections => OffersConnections(sw) && !state.ConnectionsEmpty,
            LinkedDataSubTab.Geo => state.HasGeo,
            _ => false
            };

        public static List<LinkedDataSubTab> VisibleTabs(
            Base.CompositeObjects.DadObjectWrapper? sw,
            LinkedDataPaneState state,
            IEnumerable<LinkedDataSubTab>? exclude = null)
            {
            var excluded = exclude == null ? new HashSet<LinkedDataSubTab>() : new HashSet<LinkedDataSubTab>(exclude);
            return StripOrder.Where(t => !excluded.Contains(t) && IsVisible(t, sw, state)).ToList();
            }

        /// <summary>
        /// Keeps the current tab if it is still visible, otherwise falls back to the first visible
        /// tab, or to Summary when none is visible; for example, current Files with visible
        /// [Summary, Data] yields Summary.
        /// </summary>
        public static LinkedDataSubTab ResolveSelection(LinkedDataSubTab? current, IReadOnlyList<LinkedDataSubTab> visible)
            {
            if (current is LinkedDataSubTab t && visible.Contains(t))
                return t;

            return visible.Count > 0 ? visible[0] : LinkedDataSubTab.Summary;
            }
        }
    }
