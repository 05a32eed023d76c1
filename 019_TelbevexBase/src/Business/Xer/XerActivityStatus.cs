namespace Telbevex.Base.Business.Xer;

/// <summary>An activity's P6 status.</summary>
public enum XerActivityStatus {
   /// <summary>
   /// Unknown is declared last, after the recognised statuses.
   /// </summary>
   NotStarted,
   InProgress,
   Completed,
   Unknown,
}
