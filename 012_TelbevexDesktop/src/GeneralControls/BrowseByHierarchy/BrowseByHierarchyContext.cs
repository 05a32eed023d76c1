namespace Telbevex.Desktop.GeneralControls.BrowseByHierarchy
{
    public class BrowseByHierarchyContext
    {
        public enum ContextTypes { dad = 1, kedge = 2, }
        public ContextTypes ContextType { get; set; }
        public int Parent1_id { get; set; }
        public int Parent2_id { get; set; }
        public string Parent1_desc { get; set; }
        public string Parent2_desc { get; set; }

        /// <summary>
        /// The display name to use for the hierarchy root in world mode: the current
        /// project's name, or "World" when it has none.
        /// </summary>
        public static string KedgeWorldDisplayName()
        {
            var name = GeneralContext.proj?.D;
            // An empty name is treated like a missing project, so the root never shows a blank
            // label.
            return string.IsNullOrEmpty(name) ? "World" : name;
        }
    }
}
