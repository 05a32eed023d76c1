namespace Telbevex.Base.Business.Xer;

/// <summary>An activity's P6 task type.</summary>
public enum XerActivityType {
   /// <summary>
   /// Unknown is declared last, after the recognised task types.
   /// </summary>
   Task,
   StartMilestone,
   FinishMilestone,
   LevelOfEffort,
   ResourceDependent,
   WbsSummary,
   Unknown,
}
