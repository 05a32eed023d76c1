namespace Telbevex.Base.DataResults.DAD;

/// <summary>
/// Context specification for calls that support incremental loading.
/// </summary>
public enum Contexts {
   /// <summary>
   /// Members after Attributes take 2, 3 and 4 implicitly, so a new member should be added at the
   /// end.
   /// </summary>
   Attributes = 1,
   Groups,
   FoldersOnlyForView,
   FoldersAndComponentsForView,
}
