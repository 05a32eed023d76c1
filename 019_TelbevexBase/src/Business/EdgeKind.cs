namespace Telbevex.Base.Business;

/// <summary>
/// The kind of sequencing edge between two activities: Finish to Start,
/// Start to Start, Finish to Finish, Start to Finish.
/// </summary>
public enum EdgeKind {
   /// <summary>
   /// These explicit numbers differ from NetworkEdgeType, which starts at 1.
   /// </summary>
   FS = 0,
   SS = 1,
   FF = 2,
   SF = 3,
}
