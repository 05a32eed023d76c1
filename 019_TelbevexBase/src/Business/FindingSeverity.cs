namespace Telbevex.Base.Business;

/// <summary>
/// Error is declared first, so it has the lowest numeric value.
/// </summary>
public enum FindingSeverity {
   /// <summary>The plan is not consumable.</summary>
   Error,

   /// <summary>The plan is consumable but likely wrong or surprising.</summary>
   Warning,

   /// <summary>Informational; no action required.</summary>
   Info
}
