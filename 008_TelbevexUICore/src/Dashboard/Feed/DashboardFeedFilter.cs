/*
 * Dashboard feed filter: either everything, or only the items that need the user.
 */
namespace Telbevex.UI.Core.Dashboard.Feed
{
    public enum DashboardFeedFilter
    {
        Everything,
        NeedsYou
    }
}
