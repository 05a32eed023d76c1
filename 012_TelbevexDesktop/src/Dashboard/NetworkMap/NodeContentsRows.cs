using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One source of the selected node: a saved scope (<see cref="ScopeId"/>) or a dropped
  /// scope not saved yet (<see cref="Pending"/>).</summary>
  public sealed class NodeSourceRow
  {
    public int ScopeId { get; init; }
    public SavedScope Pending { get; init; }

    public override string ToString() => Pending != null
      ? (string.IsNullOrWhiteSpace(Pending.D) ? "(new selection)" : Pending.D)
      : $"Saved selection #{ScopeId}";
  }

  /// <summary>One activity added to the selected node by hand.</summary>
  public sealed class NodeActivityRow
  {
    public int Id { get; init; }
  }
}
