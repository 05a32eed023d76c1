namespace Telbevex.Base.Business.Evms;

/// <summary>
/// Earned-value technique — the rule that ties an activity's physical
/// % complete to its earned value.
/// </summary>
public enum EvTechnique {
   /// <summary>No technique recorded.</summary>
   Unset,

   /// <summary>BCWP is 0 at start, 100% at finish.</summary>
   ZeroHundred,

   /// <summary>BCWP is 50% at start, 100% at finish.</summary>
   FiftyFifty,

   /// <summary>BCWP = BCWS × actual % complete.</summary>
   PercentComplete,

   /// <summary>Weighted milestones.</summary>
   WeightedMilestone,

   /// <summary>Level of effort.</summary>
   LOE,

   /// <summary>Apportioned effort.</summary>
   Apportioned,
}
