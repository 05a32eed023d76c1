/*
 * Carries one temp-table reference string, like the other spreadsheet inputs.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;

public sealed record FinalResultsInput(string TempTableRef);
