using System;
using System.Collections.Generic;

namespace Telbevex.Base.ViewModels.Pivot
{
    /// <summary>
    /// A set of activity-state buckets rolled up into proportional slices, together with
    /// the total number of activities they cover.
    /// </summary>
    public sealed record StateRollup(IReadOnlyList<StateRollupSlice> Slices, int Total)
    {
        /// <summary>
        /// Shared instance returned for null or all-zero input, so callers get an empty slice list
        /// and a zero total rather than null.
        /// </summary>
        public static readonly StateRollup Empty = new(Array.Empty<StateRollupSlice>(), 0);
    }
}
