namespace Telbevex.Base.Business;

/// <summary>
/// Classification of a link node.
/// </summary>
public enum LinkPattern {
   /// <summary>
   /// Same names as LinkNodePattern but without a None member, so the numbers are shifted by one.
   /// </summary>
   MatchByKey,
   ChainByOrder,
   SetToSet,
   Gate,
   ProgressThreshold,
   Spatial,
}
