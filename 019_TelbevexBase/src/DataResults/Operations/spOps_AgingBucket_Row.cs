namespace Telbevex.Base.DataResults.Operations
{
    /// <summary>
    /// One row of spOps_AgingBucket. A read model over the sproc result —
    /// field names match its column aliases, deliberately not camelCase.
    /// </summary>
    public class spOps_AgingBucket_Row
    {
        /// <summary>
        /// BucketOrder, not BucketLabel, carries the bucket sequence. Sorting by label text would
        /// not follow it.
        /// </summary>
        public int BucketOrder { get; set; }
        public string BucketLabel { get; set; }
        public int ActivityCount { get; set; }
        /// <summary>
        /// A long, because it is a sum of overdue days across many activities and can exceed int
        /// range where a single maximum cannot.
        /// </summary>
        public long TotalDaysOverdue { get; set; }
        /// <summary>
        /// Nullable, so a bucket can arrive without a maximum. Treat null apart from 0.
        /// </summary>
        public int? MaxDaysOverdue { get; set; }
    }
}
