using System.Collections.Generic;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One activity of the map's population: its state, discipline lane and the identity
  /// key the match patterns pair on.</summary>
  public sealed class SampleActivity
  {
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Discipline { get; set; } = "";
    public int State { get; set; }
    public string Key { get; set; } = "";
    public int Order { get; set; }
    public bool IsMilestone { get; set; }
  }

  /// <summary>A population plus the maps built over it.</summary>
  public sealed class SampleBundle
  {
    public Dictionary<int, SampleActivity> Population { get; } = new();
    public List<MapItem_VM> Maps { get; } = new();
  }
}
