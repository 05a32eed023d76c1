namespace Telbevex.D
{
    /// <summary>
    /// Classes (B) of the dad tree rows that the Browse by Location menu acts on. The numbers are
    /// the dad classes that IconCatalog.ForXObj draws for the same rows: 59 folders, 69 folder
    /// graphs, 14 views.
    /// </summary>
    public enum RegB
    {
        file_view_gui = 14,
        file_cat_gui = 59,
        file_cats_graph_gui = 69,
    }

    /// <summary>Sub-class (C) of a view row; 1819 is the saved-layout view (see LinkedDataPaneState.OffersChildren).</summary>
    public enum RegC
    {
        file_regfile_gui = 1819,
    }
}
