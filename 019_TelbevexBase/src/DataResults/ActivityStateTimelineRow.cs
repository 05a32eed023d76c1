namespace Telbevex.Base.DataResults
{
    /// <summary>
    /// One point on the timeline chart: how many activities in the scope were in one
    /// state on one day. <see cref="State"/> is the activity state as its number, so
    /// this type stands on its own without needing the activity model.
    /// </summary>
    public class ActivityStateTimelineRow
    {
        /// <summary>
        /// One row per state per day, so a day's total across states is the sum of its rows'
        /// counts.
        /// </summary>
        public System.DateTime SnapshotDate { get; set; }
        public int State { get; set; }
        public int ActivityCount { get; set; }
    }
}
