namespace Telbevex.Base.Business;

/// <summary>
/// One activity/milestone of a dependency map — the input for the network analyzer.
/// </summary>
public sealed record DependencyActivity(
    int Id,
    string Key = "",
    int Order = 0,
    bool IsMilestone = false,
    string Title = "",
    bool IsComplete = false);
