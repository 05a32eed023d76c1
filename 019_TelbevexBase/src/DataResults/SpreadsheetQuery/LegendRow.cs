namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>A row of the spreadsheet's legend: the column a field went in as and what the field
/// holds.</summary>
/// <param name="Column">The spreadsheet column, zero-based.</param>
/// <param name="Name">The name the field went in as.</param>
/// <param name="Description">What the field holds.</param>
public sealed record LegendRow(int Column, string Name, string Description);
