namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Coarse classification of what's in an Excel cell.
/// </summary>
public enum ExcelCellKind {
   /// <summary>
   /// Blank comes first, so a default ExcelCellKind is Blank.
   /// </summary>
   Blank,
   Text,
   Number,
   Date,
   Boolean,
}
