using Telbevex.Base.Business;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>A link from one selector card to another: how their members pair up
  /// (<see cref="Pattern"/>), the dependency type (<see cref="Edge"/>) and the lag.</summary>
  public sealed class Linker_VM : Base_VM
  {
    public SelectorRef_VM Source { get; set; }

    public SelectorRef_VM Target { get; set; }

    public LinkPattern Pattern { get; set; } = LinkPattern.SetToSet;

    public EdgeKind Edge { get; set; } = EdgeKind.FS;

    /// <summary>Lag in whole days.</summary>
    public int LagDays { get; set; }

    /// <summary>The shared key the match patterns pair members on.</summary>
    public string MatchKeyName { get; set; } = "key";

    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        _isSelected = value;
        RaisePropertyChanged(nameof(IsSelected));
      }
    }
    private bool _isSelected;
  }
}
