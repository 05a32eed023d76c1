namespace Telbevex.Base.Business.Xer;

/// <summary>Severity of a parse / map diagnostic.</summary>
public enum XerFindingSeverity {
   /// <summary>
   /// The order runs the opposite way to FindingSeverity, where Error has the lowest value.
   /// </summary>
   Info,
   Warning,
   Error,
}
