/*
 * Kinds of dashboard feed event. Other is the first value, so it is the default.
 */
namespace Telbevex.UI.Core.Dashboard.Feed
{
    public enum FeedEventKind
    {
        Other,
        StatusChange,
        Approval,
        Assignment,
        TeamChange,
        CategoryChange,
        Created,
        Updated,
        Alert,
        Comment
    }
}
