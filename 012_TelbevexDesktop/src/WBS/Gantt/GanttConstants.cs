namespace Telbevex.Desktop.WBS.Gantt
{
    /// <summary>
    /// Style constants for WBS gantt row drawing.
    /// </summary>
    public static class GanttConstants
    {
        public const double RowHeight = 38;
        /// <summary>
        /// Ten times RowHeight: 10 * 38 = 380.
        /// </summary>
        public const double ProofCardRowHeight = 380;
        public const double BarHeight = 18;
        public const double ActualBarHeight = 6;
        public const double SummaryBarHeight = 3;
        /// <summary>
        /// Holds only while RowHeight and BarHeight stay 38 and 18, since (38 - 18) / 2 = 10.
        /// Update it if either one changes.
        /// </summary>
        public const double BarTopMargin = 10;   // (RowHeight-BarHeight)/2 centers the scheduled bar vertically
        public const double HeaderHeight = 44;
        public const double MilestoneSize = 10;
        public const double ArrowGap = 4;
        public const double OpenActualStubWidth = 8;
        public const double PanelHeaderHeight = 44;
    }
}
