namespace Telbevex.Base.Business.Xer;

/// <summary>Derived block status of a work package.</summary>
public enum WorkPackageStatus {
   /// <summary>
   /// A work package's status is derived, not stored on it.
   /// </summary>
   NotStarted,
   Active,
   Complete,
}
