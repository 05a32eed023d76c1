namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// How many of an open spreadsheet's data columns come out at their full width,
/// as opposed to cut short by the pane's edge.
/// </summary>
public readonly record struct SpreadsheetColumnFit(
        int                       Total,
        int                       FullyInside,
        IReadOnlyList<string>     CutCaptions,
        double                    TotalWidthDip)
{
    /// <summary>
    /// Fits depends only on the cut captions; Total and FullyInside are not compared.
    /// </summary>
    public bool Fits => CutCaptions.Count == 0;
}
