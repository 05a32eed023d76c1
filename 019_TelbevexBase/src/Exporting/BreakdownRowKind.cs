namespace Telbevex.Base.Exporting;

/// <summary>
/// One breakdown row's own kind. <c>Folder</c> is a folder's own header line; <c>Child</c> is a child row; <c>Total</c> is a total row.
/// </summary>
public enum BreakdownRowKind {
   /// <summary>
   /// Folder is the default value of this enum.
   /// </summary>
   Folder,
   Child,
   Total
}
