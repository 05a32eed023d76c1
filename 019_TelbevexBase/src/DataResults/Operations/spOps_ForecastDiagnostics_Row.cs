namespace Telbevex.Base.DataResults.Operations
{
    /// <summary>
    /// One row of spOps_ForecastDiagnostics. Single-row diagnostics sibling to
    /// spOps_ForecastMonth. A read model over the sproc result —
    /// field names match its column aliases, deliberately not camelCase.
    /// </summary>
    public class spOps_ForecastDiagnostics_Row
    {
        /// <summary>
        /// Counts describe the whole forecast window bounded by WindowStart and WindowEnd below.
        /// </summary>
        public int ActivitiesInScope { get; set; }
        public int RecurringActivities { get; set; }
        public int ProjectedOccurrences { get; set; }
        public int CommittedOccurrences { get; set; }
        /// <summary>
        /// TruncatedActivities counts activities that hit MaxOccurrencesPerActivity, the cap
        /// reported alongside it.
        /// </summary>
        public int TruncatedActivities { get; set; }
        public int MaxOccurrencesPerActivity { get; set; }
        public DateTime WindowStart { get; set; }
        public DateTime WindowEnd { get; set; }
    }
}
