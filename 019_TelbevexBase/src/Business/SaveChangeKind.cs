namespace Telbevex.Base.Business;

/// <summary>Which kind of change a diff entry describes.</summary>
public enum SaveChangeKind {
   /// <summary>The key exists in both; its value differs.</summary>
   Changed,

   /// <summary>The key is new since the older save.</summary>
   Added,

   /// <summary>The key is gone since the older save.</summary>
   Removed,

   /// <summary>
   /// A repeatable group's rows were reordered.
   /// </summary>
   Moved,
}
