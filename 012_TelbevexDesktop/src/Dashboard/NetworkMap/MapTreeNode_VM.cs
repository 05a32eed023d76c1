using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
  /// <summary>
  /// One row of the Network Map browser tree: the hidden super root, the "Saved" and "My maps"
  /// branches, a persisted folder, a map leaf, or the loading placeholder. Saved branches and
  /// folders read their children from the server when expanded; "My maps" holds maps kept in
  /// memory until saved.
  /// </summary>
  public sealed class MapTreeNode_VM : GenericNode_VM, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected override void RaisePropertyChanged(string propName)
      => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

    public MapNodeKind Kind { get; private set; }

    public string Name
    {
      get => _name;
      set
      {
        _name = value;
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(Caption));
      }
    }
    private string _name = "";

    /// <summary>The row text: the map's name (with its unsaved marker), or the branch name with
    /// its map count.</summary>
    public string Caption => Kind == MapNodeKind.Map && Map != null ? Map.CurrentName
      : MapCount > 0 ? $"{Name} ({MapCount})" : Name;

    /// <summary>The map of a leaf; null for every other kind.</summary>
    public MapItem_VM Map { get; private set; }

    /// <summary>The folder object's id (a persisted folder), or the project id (the Saved branch).</summary>
    public int FolderId { get; private set; }

    /// <summary>Maps counted beneath this branch or folder.</summary>
    public int MapCount { get; private set; }

    public bool IsLeaf => Kind == MapNodeKind.Map;

    /// <summary>Anything that holds child rows.</summary>
    public bool IsGroup => Kind != MapNodeKind.Map && Kind != MapNodeKind.Placeholder;

    public bool IsPersistedFolder => Kind == MapNodeKind.Folder && FolderId > 0;

    public bool IsSavedRoot => Kind == MapNodeKind.SavedRoot;

    /// <summary>A leaf's map is active; a group is active when any map beneath it is. Setting a
    /// group sets every map beneath it.</summary>
    public bool IsActive
    {
      get => IsLeaf ? Map?.IsActive ?? false : Children.OfType<MapTreeNode_VM>().Any(c => c.IsActive);
      set
      {
        if (IsLeaf) { if (Map != null) Map.IsActive = value; }
        else foreach (var c in Children.OfType<MapTreeNode_VM>()) c.IsActive = value;
        RaisePropertyChanged(nameof(IsActive));
      }
    }

    public static MapTreeNode_VM Hidden() => new MapTreeNode_VM { Kind = MapNodeKind.Folder, Name = "", IsRootNode = true, ChildrenLoaded = true };

    public static MapTreeNode_VM SavedRoot(int projectId, int mapCount) => WithPlaceholder(new MapTreeNode_VM
    {
      Kind = MapNodeKind.SavedRoot, Name = "Saved maps", FolderId = projectId, MapCount = mapCount, HasChildren = mapCount > 0,
    });

    public static MapTreeNode_VM MyMapsRoot() => new MapTreeNode_VM { Kind = MapNodeKind.MyMapsRoot, Name = "My maps", ChildrenLoaded = true, IsExpanded = true };

    public static MapTreeNode_VM FolderNode(string name, int folderId, int mapCount) => WithPlaceholder(new MapTreeNode_VM
    {
      Kind = MapNodeKind.Folder, Name = name ?? "(folder)", FolderId = folderId, MapCount = mapCount, HasChildren = true,
    });

    public static MapTreeNode_VM MapLeaf(MapItem_VM map)
    {
      var leaf = new MapTreeNode_VM { Kind = MapNodeKind.Map, Name = map?.Name ?? "", Map = map, ChildrenLoaded = true };
      if (map != null)
        map.PropertyChanged += (_, e) =>
        {
          if (e.PropertyName == nameof(MapItem_VM.Name)) leaf.Name = map.Name;
          else if (e.PropertyName == nameof(MapItem_VM.CurrentName)) leaf.RaisePropertyChanged(nameof(Caption));
          else if (e.PropertyName == nameof(MapItem_VM.IsActive)) leaf.RaisePropertyChanged(nameof(IsActive));
        };
      return leaf;
    }

    /// <summary>A branch that loads lazily shows one placeholder row, so it can be expanded.</summary>
    private static MapTreeNode_VM WithPlaceholder(MapTreeNode_VM node)
    {
      node.Children.Add(Placeholder());
      return node;
    }

    private static MapTreeNode_VM Placeholder() => new MapTreeNode_VM { Kind = MapNodeKind.Placeholder, Name = "Loading…", ChildrenLoaded = true };

    public override GenericNode_VM NewChildNode(GenericCore_VM core) => Placeholder();

    /// <summary>The Saved branch and persisted folders read their children from the server; the
    /// other kinds keep the children they were given.</summary>
    public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
    {
      if (core is not NetworkMapTreeCore_VM tree || !(IsSavedRoot || IsPersistedFolder) || IsRootNode) return;
      var kids = await tree.LoadGroupChildrenAsync(FolderId);
      Children.Clear();
      foreach (var k in kids)
      {
        k.ParentNode = this;
        Children.Add(k);
      }
      ChildrenLoaded = true;
    }

    /// <summary>In-memory branches keep their children when collapsed; only server-backed ones
    /// reset to reload on the next expand.</summary>
    public override Task ResetChildren(GenericCore_VM core, object dispatcher, bool addLoadingNodeIfItHadChildren)
      => IsSavedRoot || IsPersistedFolder ? base.ResetChildren(core, dispatcher, addLoadingNodeIfItHadChildren) : Task.CompletedTask;

    public void SetExpandedRecursive(bool expanded)
    {
      if (!IsGroup) return;
      IsExpanded = expanded;
      foreach (var c in Children.OfType<MapTreeNode_VM>()) c.SetExpandedRecursive(expanded);
    }
  }
}
