namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Everything the export needs of an option's state, and nothing about where that state
/// came from - a form's toggles, or the DTO a saved recipe deserialised into.
/// </summary>
public readonly record struct SpreadsheetPdfOptionValues
{
    /// <summary>
    /// Parameter names match the properties so that named arguments read the same as the init
    /// syntax; AttributeLegend is last and optional so that callers passing the first seven still
    /// compile.
    /// </summary>
    public SpreadsheetPdfOptionValues(
        bool CoverPage,
        bool SpreadsheetRows,
        bool PageNumbers,
        bool AttachmentImages,
        bool NoCharts,
        bool PieByStates,
        bool PieByValues,
        bool AttributeLegend = false)
    {
        this.CoverPage         = CoverPage;
        this.SpreadsheetRows   = SpreadsheetRows;
        this.PageNumbers       = PageNumbers;
        this.AttachmentImages  = AttachmentImages;
        this.NoCharts          = NoCharts;
        this.PieByStates       = PieByStates;
        this.PieByValues       = PieByValues;
        this.AttributeLegend   = AttributeLegend;
    }

    public bool CoverPage        { get; init; }
    public bool SpreadsheetRows  { get; init; }
    public bool PageNumbers      { get; init; }
    public bool AttachmentImages { get; init; }
    public bool NoCharts         { get; init; }
    public bool PieByStates      { get; init; }
    public bool PieByValues      { get; init; }

    /// <summary>
    /// An extra section setting out each attribute's long description. Off by default.
    /// </summary>
    public bool AttributeLegend  { get; init; }

    /// <summary>
    /// The order of the out parameters matches the constructor, so positional deconstruction lines
    /// up with positional construction.
    /// </summary>
    public void Deconstruct(
        out bool CoverPage,
        out bool SpreadsheetRows,
        out bool PageNumbers,
        out bool AttachmentImages,
        out bool NoCharts,
        out bool PieByStates,
        out bool PieByValues,
        out bool AttributeLegend)
    {
        CoverPage        = this.CoverPage;
        SpreadsheetRows  = this.SpreadsheetRows;
        PageNumbers      = this.PageNumbers;
        AttachmentImages = this.AttachmentImages;
        NoCharts         = this.NoCharts;
        PieByStates      = this.PieByStates;
        PieByValues      = this.PieByValues;
        AttributeLegend  = this.AttributeLegend;
    }
}
