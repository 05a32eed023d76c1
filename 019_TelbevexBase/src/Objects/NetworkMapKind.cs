namespace Telbevex.Base.Objects;

/// <summary>
/// How a network's edges and points are filtered. <c>None</c> is the
/// no-network value.
/// </summary>
public enum NetworkMapKind {
   /// <summary>
   /// None at 0 is the no-network value and the default.
   /// </summary>
   None = 0,
   Normal,
   ActivityType,
}
