using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>
    /// Loads dashboard feed items and marks them as read.
    /// </summary>
    public interface IDashboardFeed
    {
        /// <summary>
        /// maxCount caps how many items come back.
        /// </summary>
        Task<IReadOnlyList<DashboardFeedItem>> LoadAsync(string tempTableRef, int teamAeId, DashboardFeedFilter filter,
            int maxCount, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the count the store reports as marked read.
        /// </summary>
        Task<int> MarkReadAsync(IReadOnlyList<long> udeIds, CancellationToken cancellationToken = default);
    }
}
