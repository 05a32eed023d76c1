namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>What an Events entry is about — it drives the bullet icon.</summary>
    public enum FeedEventKind { Alert, Created, Assignment, StatusChange, Approval, TeamChange, CategoryChange, Updated, Comment }

    /// <summary>
    /// How an Events entry presents: its kind and its title. PURE MAPPING, side-effect free.
    /// </summary>
    public readonly record struct FeedEventPresentation(
        FeedEventKind Kind,
        string        Title);
}
