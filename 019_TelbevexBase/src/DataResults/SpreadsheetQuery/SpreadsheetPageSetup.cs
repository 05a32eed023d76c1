namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The sheet's printed size, in millimetres, and the scale a grid is printed at so
/// that its full width fits one page.
/// </summary>
public readonly record struct SpreadsheetPageSetup(
    double WidthMm,
    double HeightMm,
    double MarginsMm,
    double Scale);
