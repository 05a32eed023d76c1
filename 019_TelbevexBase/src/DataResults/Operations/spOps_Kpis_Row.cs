namespace Telbevex.Base.DataResults.Operations
{
    /// <summary>
    /// One row of spOps_Kpis. A read model over the sproc result — field names
    /// match its column aliases, deliberately not camelCase.
    /// </summary>
    public class spOps_Kpis_Row
    {
        public int TotalActivities { get; set; }
        public int ActiveCount { get; set; }
        public int FlaggedCount { get; set; }
        public int AcceptedCount { get; set; }
        public int OverdueCount { get; set; }
        public int AtRiskCount { get; set; }
        public int OnTrackCount { get; set; }
        public int NoDueDateCount { get; set; }
        /// <summary>
        /// Nullable maximum and average: with no overdue activities there is nothing to take them
        /// over, so null rather than 0.
        /// </summary>
        public int? MaxDaysOverdue { get; set; }
        public double? AvgDaysOverdue { get; set; }
    }
}
