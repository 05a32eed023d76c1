namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>
    /// How an Events entry presents: its kind and its title. PURE MAPPING, side-effect free.
    /// </summary>
    public readonly record struct FeedEventPresentation(
        FeedEventKind Kind,
        string        Title);
}
