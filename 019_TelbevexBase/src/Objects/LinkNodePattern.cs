namespace Telbevex.Base.Objects;

/// <summary>
/// Classification of a link node; <c>None</c> when it has none.
/// </summary>
public enum LinkNodePattern {
   /// <summary>
   /// Numbered one higher than LinkPattern because of the None slot at 0.
   /// </summary>
   None = 0,
   MatchByKey = 1,
   ChainByOrder = 2,
   SetToSet = 3,
   Gate = 4,
   ProgressThreshold = 5,
   Spatial = 6,
}
