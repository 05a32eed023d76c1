using System.Collections.Generic;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>One node of a folder tree built from the Activity Types: a folder with children, or
  /// a leaf holding a built map.</summary>
  public sealed class MapBuildNode
  {
    public string Name { get; private set; }

    public bool IsFolder { get; private set; }

    public MapItem_VM Map { get; private set; }

    public List<MapBuildNode> Children { get; } = new();

    public static MapBuildNode Folder(string name) => new MapBuildNode { Name = name, IsFolder = true };

    public static MapBuildNode Leaf(MapItem_VM map) => new MapBuildNode { Name = map?.Name, Map = map };

    /// <summary>The maps of every leaf under this node, in tree order.</summary>
    public IEnumerable<MapItem_VM> AllMaps()
    {
      if (Map != null) yield return Map;
      foreach (var c in Children)
        foreach (var m in c.AllMaps())
          yield return m;
    }
  }
}
