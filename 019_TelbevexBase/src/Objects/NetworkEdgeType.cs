namespace Telbevex.Base.Objects;

/// <summary>
/// A network edge's constraint type.
/// </summary>
public enum NetworkEdgeType {
   /// <summary>
   /// Starts at 1, so a default NetworkEdgeType (0) is not a named member.
   /// </summary>
   FinishStart = 1,
   StartStart,
   FinishFinish,
   StartFinish,
}
