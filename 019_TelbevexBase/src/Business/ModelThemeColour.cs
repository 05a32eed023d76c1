namespace Telbevex.Base.Business;

/// <summary>
/// A named theme colour and its alpha, red, green and blue components.
/// </summary>
public readonly record struct ModelThemeColour(string CssName, byte A, byte R, byte G, byte B);
