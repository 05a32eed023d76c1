using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Kedge = Telbevex.Base.Kedge;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.SchemaDriven{
/// <summary>
/// One tree row: an object node (IsObject) that can expand, or a group/message node that cannot.
/// </summary>
public sealed class RelTreeNode_VM
{
  public int ObjId {get; init;}
  public bool IsObject {get; init;}
  public string Header {get; init;} = "";
  public string? IconKind {get; init;}
  public bool IsMissing {get; init;}
  public ObservableCollection<RelTreeNode_VM> Children {get;} = new();
  public bool IsLoaded {get; set;}
  public bool IsPlaceholder {get; init;}
  /// <summary>
  /// Object ids on the path from the root to this node; a child is given no placeholder when its id
  /// is already here, which stops cycles.
  /// </summary>
  public IReadOnlyCollection<int> AncestorObjIds {get; init;} = Array.Empty<int>();
  /// <summary>
  /// Stands in as the only child so the expander arrow shows before the real children are loaded.
  /// </summary>
  public static RelTreeNode_VM Placeholder() => new(){IsPlaceholder = true, Header = "Loading…"};
}

/// <summary>Relations tree for a Kedge object inspector — lazy, cycle/dup-guarded.</summary>
public partial class KedgeRelationsTree : UserControl
{
  public event Action<int>? OpenObjectRequested;
  Kedge.KedgeSchema _schema = Kedge.KedgeSchema.Empty;

  public KedgeRelationsTree(){InitializeComponent();}

  /// <summary>
  /// Rebuilds the tree from scratch for one root object; a load failure becomes a single message
  /// row instead of an exception.
  /// </summary>
  public async void Init(int rootObjId, Kedge.KedgeSchema schema)
  {
    _schema = schema ?? Kedge.KedgeSchema.Empty;
    tree.Items.Clear();
    try
    {
      var reader = new Telbevex.L4.Toolbox.AE.Schema.KedgeObjectReader(GeneralContext.Tools, _schema);
      var (type, name, iconKind, _) = await reader.LoadDetailAsync(rootObjId);
      var root = new RelTreeNode_VM{ObjId = rootObjId, IsObject = true, Header = $"{name} ({type})",
        IconKind = iconKind,
        AncestorObjIds = Array.Empty<int>()};
      // Without this placeholder the root would have no expander and OnItem_Expanded would never
      // run for it.
      root.Children.Add(RelTreeNode_VM.Placeholder());
      tree.Items.Add(root);
      // Expand after the items panel generates the container (async void → safe to await a render pass).
      await Dispatcher.Yield(DispatcherPriority.Loaded);
      // Forces container generation so ContainerFromItem below returns the item instead of null.
      tree.UpdateLayout();
      if (tree.ItemContainerGenerator.ContainerFromItem(root) is TreeViewItem tvi) tvi.IsExpanded = true;
    }
    catch (Exception ex)
    {
      tree.Items.Add(new RelTreeNode_VM{Header = $"Could not load relations: {ex.Message}"});
    }
  }

  /// <summary>Called after Init: waits out the lazy level-1 loads (placeholder → real groups, up to ~10s),
  /// then expands each group node (level 2). Fine-grained level-3 rows are placeholders under those groups,
  /// expanding lazily as the user walks the graph.</summary>
  public async Task ExpandGroupsAsync()
  {
    await Dispatcher.Yield(DispatcherPriority.Loaded);
    tree.UpdateLayout();
    if (tree.Items.Count == 0 || tree.Items[0] is not RelTreeNode_VM root) return;
    if (tree.ItemContainerGenerator.ContainerFromItem(root) is not TreeViewItem rootTvi) return;
    rootTvi.IsExpanded = true;   // level 1 already loading (fired in Init)
    // Polls up to 40 times at 250 ms, about 10 s, until level 1 has replaced its placeholder;
    // after that it goes on with whatever loaded.
    for (int i = 0; i < 40 && root.Children.Any(c => c.IsPlaceholder); i++)
    {
      await Task.Delay(250);
      await Dispatcher.Yield(DispatcherPriority.Loaded);
    }
    tree.UpdateLayout();
    foreach (var group in root.Children)   // level-2 group nodes
    {
      if (rootTvi.ItemContainerGenerator.ContainerFromItem(group) is TreeViewItem gti) gti.IsExpanded = true;
    }
    await Dispatcher.Yield(DispatcherPriority.Loaded);
  }

  async void OnItem_Expanded(object sender, RoutedEventArgs e)
  {
    if (sender is not TreeViewItem{ DataContext: RelTreeNode_VM node }) return;
    // Group and message nodes never load, and IsLoaded makes each object load only once even when
    // it is collapsed and expanded again.
    if (!node.IsObject || node.IsLoaded) return;
    // Set before the await so a second Expanded event during the load cannot start a second load.
    node.IsLoaded = true;
    // Removes the placeholder before the real children are added.
    node.Children.Clear();
    try
    {
      var reader = new Telbevex.L4.Toolbox.AE.Schema.KedgeObjectReader(GeneralContext.Tools, _schema);
      var edges = await reader.LoadEdgesAsync(node.ObjId);
      // Group all peers under one node per relationship — the relationship appears once as a group of its peers,
      // instead of being repeated on every peer row.
      var groups = new List<(string Header, List<Kedge.KedgeEdge> Items)>();
      foreach (var edge in edges)
      {
        // Linear search keeps groups in first-seen edge order; a default tuple (Items null) means
        // the header is new.
        var g = groups.Find(x => x.Header == edge.GroupHeader);
        if (g.Items == null) { g = (edge.GroupHeader, new List<Kedge.KedgeEdge>()); groups.Add(g); }
        g.Items.Add(edge);
      }
      if (groups.Count == 0) node.Children.Add(new RelTreeNode_VM{Header = "(no relationships)"});
      // One shared set for all children: this node's ancestors plus itself.
      var childAncestors = new HashSet<int>(node.AncestorObjIds){ node.ObjId };
      foreach (var (groupName, items) in groups)
      {
        // The arrow follows the first edge of the group only, assuming all edges in a group point
        // the same way.
        string groupIcon = items[0].Outbound ? "ArrowRightThin" : "ArrowLeftThin";
        var groupNode = new RelTreeNode_VM{Header = $"{groupName} ({items.Count})", IsObject = false, IconKind = groupIcon,
          // no AncestorObjIds: a relationship name is NOT a guid-path — it only identifies the endpoint
          // rows under it, whose own lazy expansion applies the real cycle guard.
        };
        foreach (var edge in items)
        {
          var child = new RelTreeNode_VM{ObjId = edge.OtherId, IsObject = true,
            Header = edge.OtherType == "missing" ? $"#{edge.OtherId} (missing)" : $"{edge.OtherName} ({edge.OtherType})",
            IconKind = edge.OtherIconKind, IsMissing = edge.OtherType == "missing",
            AncestorObjIds = childAncestors};
          // Missing objects and ids already on the path get no placeholder, so they cannot be
          // expanded.
          if (edge.OtherType != "missing" && !childAncestors.Contains(edge.OtherId))
            child.Children.Add(RelTreeNode_VM.Placeholder());   // lazy expansion placeholder
          groupNode.Children.Add(child);
        }
        node.Children.Add(groupNode);
      }
    }
    catch (Exception ex) { node.Children.Add(new RelTreeNode_VM{Header = $"Error: {ex.Message}"}); }
  }

  void OnOpenObject_Click(object sender, RoutedEventArgs e)
  {
    var node = NodeOf(sender);
    // Only real object rows with a positive id can be opened; group and message rows carry ObjId
    // 0.
    if (node != null && node.IsObject && node.ObjId > 0) OpenObjectRequested?.Invoke(node.ObjId);
  }
  void OnCopyId_Click(object sender, RoutedEventArgs e)
  {
    var node = NodeOf(sender);
    if (node != null && node.IsObject && node.ObjId > 0) System.Windows.Clipboard.SetText(node.ObjId.ToString());
  }
  void OnCopyName_Click(object sender, RoutedEventArgs e)
  {
    var node = NodeOf(sender);
    // Copies the shown header, so for objects this includes the "(type)" suffix.
    if (node != null) System.Windows.Clipboard.SetText(node.Header);
  }
  static RelTreeNode_VM? NodeOf(object sender)
  {
    // The menu's DataContext is not used; the node is taken from the element the context menu is
    // placed on.
    if (sender is MenuItem{ Parent: ContextMenu cm } &&
        cm.PlacementTarget is FrameworkElement fe && fe.DataContext is RelTreeNode_VM node)
      return node;
    return null;
  }
}
}
