namespace Telbevex.Desktop.WBS.Gantt
{
    /// <summary>
    /// The gantt's coarse zoom steps: Day (most detail), Week (mid), Month (widest).
    /// </summary>
    public enum ZoomLevel
    {
        /// <summary>
        /// Declared from finest to coarsest, with underlying values 0, 1 and 2.
        /// </summary>
        Day,
        Week,
        Month
    }
}
