namespace Telbevex.Base.Business;

/// <summary>
/// Business-layer text rules for the configuration editor. Kept here so they can be unit-tested -
/// plain string helpers with no main window or UI resources.
/// </summary>
public static class ConfigChangeText
{
    /// <summary>Heading of the base "something was edited" notice in the Edit Configuration dialog's
    /// notification list.</summary>
    public const string BeforeYouSave = "Before you save";

    /// <summary>The dialog's notification heading for a pivot-tree edit. Named for the type when one
    /// is given; blank (or absent) names fall back to the type-neutral <see cref="BeforeYouSave"/>.</summary>
    public static string BeforeYouSaveTitle(string? typeName) =>
        string.IsNullOrWhiteSpace(typeName) ? BeforeYouSave : $"Before you save - '{typeName.Trim()}'";
}
