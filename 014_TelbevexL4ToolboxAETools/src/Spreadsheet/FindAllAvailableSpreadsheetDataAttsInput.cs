/*
 * Holds only the temp table reference that a spreadsheet lookup runs against.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

public sealed record FindAllAvailableSpreadsheetDataAttsInput(string TempTableRef);
