namespace Telbevex.Base.DataResults.Operations
{
    /// <summary>
    /// One row of spOps_ForecastMonth. A read model over the sproc result —
    /// field names match its column aliases, deliberately not camelCase.
    /// </summary>
    public class spOps_ForecastMonth_Row
    {
        public int MonthOrder { get; set; }
        public DateTime MonthStart { get; set; }
        /// <summary>
        /// Defaults to "" so the label is non-null even when the column is absent.
        /// </summary>
        public string MonthLabel { get; set; } = "";
        public int CommittedCount { get; set; }
        public int ProjectedCount { get; set; }
        /// <summary>
        /// TotalCount sits next to CommittedCount and ProjectedCount. Consumers should read it as
        /// given rather than recompute it.
        /// </summary>
        public int TotalCount { get; set; }
        /// <summary>
        /// This counts activities, unlike CommittedCount, which counts occurrences; one activity
        /// can contribute several.
        /// </summary>
        public int CommittedActivities { get; set; }
    }
}
