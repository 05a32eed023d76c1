namespace Telbevex.Base;

/// <summary>
/// How the UI ranks an access-request destination's status. Declaration order
/// is sort order.
/// </summary>
public enum DestinationStatusRank {
   /// <summary>
   /// Sorts first because declaration order is the sort order.
   /// </summary>
   Primary,
   Neutral,
   Destructive,
}
