/*
 * Authoring operations for an editable dependency map: placing nodes from drops or inserts,
 * attaching sources and activities to nodes, creating and removing links, tracking selection, and
 * deriving a schedule plan. Most edits end by raising AuthoringChanged and calling Recompute.
 * Recompute rebuilds the graph for every active map at activity grain, at set grain, or for one
 * drilled set, depending on _isSetGrain and _drilledSetKey. Node content edits go through
 * AfterNodeContentsChanged, which re-resolves members, refreshes the contents rows and then
 * recomputes. Schedule derivation resolves and counts each node's activities, checks their Work
 * Package, runs ScheduleDerivation on keyed nodes and edges, and maps the result windows back to
 * rows.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.WpfInterop;
using GongSolutions.Wpf.DragDrop;


namespace Telbevex.Desktop.Dashboard.NetworkMap;
public sealed partial class NetworkMap_VM : Base_VM{

  /// <summary>
  /// Uses the node's first pending scope if it has one. Otherwise it builds a scope from the first
  /// positive saved scope id and loads its system data. The id is set only for that fetch and is
  /// reset to 0 before the subset is built. A node with neither a pending scope nor a positive
  /// saved id gets a status message and opens nothing.
  /// </summary>
  public async Task OpenScopeSpreadsheetAsync(SelectorRef_VM node){
    if( node == null ) return;
    try{
      SavedScope? ss = node.PendingScopes.FirstOrDefault();
      if( ss == null ){
        int sid = node.SavedScopeIds.FirstOrDefault( s => s > 0 );
        if( sid <= 0 ){
          Status = "This box has no saved selection yet — drop it from the Pivot Trees panel.";
          return;
        }
        ss = new SavedScope{ id = sid, C = SavedScope.ScopeSource.PivotTree };
        ss.SystemAtts = await Tools.AE.GetSystemDataRecsAsync( ss );
        ss.id = 0;
      }
      Status = $"Opening spreadsheet for '{node.Title}'…";
      var subset = new ActivitySubsetDefinition_VM( ss );
      await subset.InitAsync( System.Windows.Application.Current.MainWindow.Dispatcher, false, null );
      await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go( subset );
      Status = $"Opened spreadsheet for '{node.Title}'.";
    }catch( Exception ex ){
      // Any failure, including the system data fetch, ends here as a notification and status text,
      // so the caller's task never faults.
      Display.Notify( "Dependency Map", "Could not open spreadsheet: " + ex.Message, Display2.Category.Error );
      Status = "Open spreadsheet failed — see notification.";
    }
  }

  /// <summary>
  /// Merges all dropped items into one node. For the items "A", "B" and "C", the title is "A +2
  /// more" and CountHint is the sum of the three counts. Nothing is added while no map is being
  /// edited.
  /// </summary>
  public void AddDroppedSelector( IReadOnlyList<(string Title, int Count)> items, double x, double y,
                                  SavedScope? scope = null ){
    if( ActiveEditMap == null || items == null || items.Count == 0 ) return;
    string title = items.Count == 1 ? items[0].Title : $"{items[0].Title} +{items.Count - 1} more";
    var node = new SelectorRef_VM{
      Title    = title,
      Grain    = NodeGrain.Set,
      FromPivot= true,
      CountHint= items.Sum( i => i.Count ),
      CanvasX  = x,
      CanvasY  = y
    };
    if( scope != null ) node.PendingScopes.Add( scope );
    ActiveEditMap.Nodes.Add( node );
    AuthoringChanged?.Invoke();
  }

  public void AddDroppedSelectorsIndividually( IReadOnlyList<(string Title, int Count)> items,
                                               IReadOnlyList<SavedScope>? scopes, double x, double y ){
    if( ActiveEditMap == null || items == null || items.Count == 0 ) return;

    // Lays items out in columns of six. Each row moves down 84 and right 28, and each column moves
    // right 210. For i = 7, col = 1 and row = 1, so the node sits at (x+238, y+84). Both
    // coordinates are clamped at 0.
    const double gap    = 210;
    const int    stackY = 6;

    for( int i = 0; i < items.Count; i++ ){
      int   col    = i / stackY;
      int   row    = i % stackY;
      double px    = Math.Max( 0, x + col * gap + row *  28 );
      double py    = Math.Max( 0, y + row *  84 );

      // Scopes pair with items by index. A null or shorter scopes list leaves the later nodes
      // without a pending scope.
      var scope = scopes != null && i < scopes.Count ? scopes[i] : null;
      var node  = new SelectorRef_VM{
        Title     = items[i].Title,
        Grain     = NodeGrain.Set,
        FromPivot = true,
        CountHint = items[i].Count,
        CanvasX   = px,
        CanvasY   = py
      };
      if( scope != null ) node.PendingScopes.Add( scope );
      ActiveEditMap.Nodes.Add( node );
    }
    AuthoringChanged?.Invoke();
  }

  /// <summary>
  /// A blank title becomes "New node". Selecting the new node also clears any selected linker, and
  /// the new node is returned.
  /// </summary>
  public SelectorRef_VM? AddInsertedNode( string title, bool isGate, double x, double y ){
    if( ActiveEditMap == null ) return null;
    var node = new SelectorRef_VM{
      Title    = string.IsNullOrWhiteSpace( title ) ? "New node" : title.Trim(),
      Grain    = NodeGrain.Set,
      IsGate   = isGate,
      CanvasX  = Math.Max( 0, x ),
      CanvasY  = Math.Max( 0, y )
    };
    ActiveEditMap.Nodes.Add( node );
    SelectNode( node );
    AuthoringChanged?.Invoke();
    return node;
  }

  /// <summary>
  /// Shifts all nodes only when some coordinate is negative, so that the smallest coordinate lands
  /// at margin. For example, minX = -30 with margin 40 gives dx = 70. An axis with no negative
  /// value is left alone, even if it is closer to the edge than margin. Returns true only if nodes
  /// moved.
  /// </summary>
  public bool NormalizeNodePositions( double margin = 40 ){
    var map = ActiveEditMap;
    if( map == null || map.Nodes.Count == 0 ) return false;

    double minX = map.Nodes.Min( n => n.CanvasX );
    double minY = map.Nodes.Min( n => n.CanvasY );
    double dx   = minX < 0 ? margin - minX : 0;
    double dy   = minY < 0 ? margin - minY : 0;
    if( dx == 0 && dy == 0 ) return false;

    foreach( var n in map.Nodes ){ n.CanvasX += dx; n.CanvasY += dy; }
    AuthoringChanged?.Invoke();
    return true;
  }

  public void AddSourceToNode( SelectorRef_VM? node, SavedScope? scope ){
    if( node == null || scope == null ) return;
    node.PendingScopes.Add( scope );
    node.FromPivot = true;
    AfterNodeContentsChanged( node );
  }

  /// <summary>
  /// Non-positive ids and ids already present are skipped, so repeated calls never create
  /// duplicates.
  /// </summary>
  public void AddActivitiesToNode( SelectorRef_VM? node, IEnumerable<int>? ids ){
    if( node == null || ids == null ) return;
    foreach( var id in ids.Where( i => i > 0 ) )
      if( !node.AddedActivityIds.Contains( id ) ) node.AddedActivityIds.Add( id );
    AfterNodeContentsChanged( node );
  }

  /// <summary>
  /// A pending scope is removed by reference and a saved scope by its id. MemberIds is cleared
  /// before the resolve that AfterNodeContentsChanged starts.
  /// </summary>
  public void RemoveSourceFromNode( SelectorRef_VM? node, NodeSourceRow? row ){
    if( node == null || row == null ) return;
    if( row.Pending != null )   node.PendingScopes.Remove( row.Pending );
    else if( row.ScopeId > 0 )  node.SavedScopeIds.Remove( row.ScopeId );
    node.MemberIds.Clear();
    AfterNodeContentsChanged( node );
  }

  /// <summary>
  /// The id is removed from both the added list and the resolved members, so it stops counting at
  /// once.
  /// </summary>
  public void RemoveAddedActivity( SelectorRef_VM? node, int id ){
    if( node == null ) return;
    node.AddedActivityIds.Remove( id );
    node.MemberIds.Remove( id );
    AfterNodeContentsChanged( node );
  }

  /// <summary>
  /// Drop formats are tried in a fixed order: activity ids, then a scope list, then a single scope.
  /// Only the first format present is used. For example, "12,x,0,12" adds 12 once, because "x" and
  /// "0" parse to 0 and are filtered out. FromPivot and the refresh happen only when something was
  /// added.
  /// </summary>
  public bool AppendDropToNode( SelectorRef_VM? node, System.Windows.IDataObject? data ){
    if( node == null || data == null ) return false;
    bool any = false;

    if( data.GetDataPresent( "WBS_ActivityIds" ) && data.GetData( "WBS_ActivityIds" ) is string csv ){
      foreach( var id in csv.Split( ',' ).Select( s => int.TryParse( s, out int v ) ? v : 0 ).Where( v => v > 0 ) )
        if( !node.AddedActivityIds.Contains( id ) ){ node.AddedActivityIds.Add( id ); any = true; }
    } else if( data.GetDataPresent( "Telbevex.NetworkMap.PivotScopeList" )
               && data.GetData( "Telbevex.NetworkMap.PivotScopeList" ) is List<SavedScope> scopes ){
      foreach( var s in scopes ){ if( s != null ){ node.PendingScopes.Add( s ); any = true; } }
    } else if( data.GetDataPresent( "Telbevex.NetworkMap.PivotScope" ) ){
      var scope = data.GetData( "Telbevex.NetworkMap.PivotScope" ) as SavedScope;
      if( scope != null ){ node.PendingScopes.Add( scope ); any = true; }
    }

    if( any ){ node.FromPivot = true; AfterNodeContentsChanged( node ); }
    return any;
  }

  /// <summary>
  /// Because this is async void, callers return before the refresh finishes. Resolve errors are
  /// swallowed so that the rows, the event and Recompute still run.
  /// </summary>
  private async void AfterNodeContentsChanged( SelectorRef_VM node ){
    try{ await ResolveNodeMembersAsync( node, default ); }catch{ }
    RefreshContentsRows();
    AuthoringChanged?.Invoke();
    Recompute();
  }

  /// <summary>
  /// mapOverride lets a plan be derived for a map other than ActiveEditMap. Nodes that are skipped
  /// still take part in the derivation and still get a row, carrying the skip reason.
  /// </summary>
  public async Task<DerivePlan> BuildDeriveSchedulePlanAsync( DateTime anchor, double daysPerActivity,
      IReadOnlyDictionary<SelectorRef_VM, double>? durationOverrides = null,
      System.Threading.CancellationToken ct = default,
      MapItem_VM? mapOverride = null ){
    var map = mapOverride ?? ActiveEditMap;
    if( map == null ) return new DerivePlan( Array.Empty<DeriveRow>(), false, "No map is being edited — pick or start a map first." );
    if( map.Nodes.Count == 0 ) return new DerivePlan( Array.Empty<DeriveRow>(), false, "The map has no activity groups yet." );

    // Only non-gate nodes with no resolved members are resolved here. A failure leaves the node
    // empty, and it is skipped below.
    foreach( var n in map.Nodes )
      if( !n.IsGate && n.MemberIds.Count == 0 ){
        try{ await ResolveNodeMembersAsync( n, ct ); }catch{ }
      }

    var countByNode = new Dictionary<SelectorRef_VM, int>();
    foreach( var n in map.Nodes ){
      int scopeSum = 0;
      if( !n.IsGate ){
        foreach( var s in n.SavedScopeIds.Where( x => x > 0 ) ){
          ct.ThrowIfCancellationRequested();
          try{
            var counts = await Tools.AE.RefreshSavedScopeStateCountAsync( s );
            if( counts != null && counts.Count > 0 ) scopeSum += counts.Sum();
          }catch{ }
        }
      }
      // The count is the largest of three values: resolved members, the summed state counts of
      // saved scopes, and the positive added ids. With 10 members, scopes summing to 14 and 3
      // added ids, the count is 14. Cancellation is checked only before each scope fetch.
      countByNode[n] = Math.Max( Math.Max( n.MemberIds.Count, scopeSum ), n.AddedActivityIds.Count( a => a > 0 ) );
    }

    var wpByNode   = new Dictionary<SelectorRef_VM, int>();
    var skipByNode = new Dictionary<SelectorRef_VM, string?>();
    foreach( var n in map.Nodes ){
      if( n.IsGate ){ skipByNode[n] = "milestone — no dates written"; continue; }
      if( n.MemberIds.Count == 0 ){ skipByNode[n] = "no activities resolved"; continue; }
      // Only the first and last members' parents are compared. A node passes when both share one
      // positive Work Package id.
      int firstPar = await ParentWorkPackageIdAsync( n.MemberIds[0] );
      int wpFirst  = firstPar;
      int wp       = n.MemberIds.Count > 1 ? await ParentWorkPackageIdAsync( n.MemberIds[^1] ) : wpFirst;
      if      ( wpFirst <= 0  ) skipByNode[n] = "activities carry no Work Package (rel-53)";
      else if ( wpFirst != wp ) skipByNode[n] = "spans more than one Work Package";
      else                      wpByNode[n]   = wpFirst;
    }

    var keyByNode  = new Dictionary<SelectorRef_VM, string>();
    var nodeByKey  = new Dictionary<string, SelectorRef_VM>();
    var nodes = new List<ScheduleDerivation.NodeInput>();
    int k = 0;
    foreach( var n in map.Nodes ){
      // Keys follow map order (n0, n1, …). The two dictionaries let result windows, which are
      // keyed, map back to nodes.
      string key = $"n{k++}";
      keyByNode[n] = key;
      nodeByKey[key] = n;
      // A duration override applies only when the dictionary holds this node. Otherwise null is
      // passed and ScheduleDerivation decides the duration.
      double? dur = ( durationOverrides != null && durationOverrides.TryGetValue( n, out var d ) ) ? d : (double?)null;
      nodes.Add( new ScheduleDerivation.NodeInput( key, countByNode[n], n.IsGate, dur ) );
    }
    // Links missing either end are dropped. The remaining ends must be nodes of this map, because
    // keyByNode holds only those. Any edge kind other than SS, FS or FF maps to StartToFinish.
    var edges = map.Linkers
      .Where( l => l.Source != null && l.Target != null )
      .Select( l => new ScheduleDerivation.EdgeInput(
          keyByNode[l.Source!], keyByNode[l.Target!],
          l.Edge switch{ EdgeKind.SS  => CriticalPath.DependencyType.StartToStart,
                         EdgeKind.FS => CriticalPath.DependencyType.FinishToStart,
                         EdgeKind.FF=> CriticalPath.DependencyType.FinishToFinish,
                         _                      => CriticalPath.DependencyType.StartToFinish }, l.LagDays ) )
      .ToList();

    var res = ScheduleDerivation.Derive( anchor, daysPerActivity, nodes, edges );
    // A cycle gets a fixed message. Any other failure passes on the derivation's own error text.
    if( !res.Ok )
      return new DerivePlan( Array.Empty<DeriveRow>(), res.HasCycle,
                             res.HasCycle ? "The map has a dependency cycle — fix it before deriving a schedule." : res.Error );

    // Names are fetched in one batch for the distinct ids. A missing name, or a failed fetch,
    // falls back to "WP #id", and a node with no Work Package shows "—".
    var wpNames = new Dictionary<int, string>();
    var wpIds   = wpByNode.Values.Distinct().ToList();
    if( wpIds.Count > 0 ){
      try{
        var objs = await Tools.AE.GetObjsAsync( wpIds ) ?? new List<Obj>();
        foreach( var o in objs )
          if( o != null && o.id > 0 ) wpNames[o.id] = o.D ?? $"WP #{o.id}";
      }catch{ }
    }

    var rows = new List<DeriveRow>();
    foreach( var w in res.Windows ){
      var n = nodeByKey[w.Key];
      wpByNode.TryGetValue( n, out int wp ); skipByNode.TryGetValue( n, out string? skip );
      rows.Add( new DeriveRow( n, n.Title, countByNode[n], wp,
                               wp > 0 ? ( wpNames.TryGetValue( wp, out var nm ) ? nm : $"WP #{wp}" ) : "—",
                               w.Start, w.Finish, w.DurationDays, w.FloatDays, w.IsCritical, skip ) );
    }
    return new DerivePlan( rows, false, null );
  }

  /// <summary>
  /// Rejects self-links and exact duplicates. A link in the reverse direction is still allowed. The
  /// new link defaults to SetToSet with a finish-to-start edge and becomes the selection.
  /// </summary>
  public Linker_VM? CreateLinker( SelectorRef_VM? source, SelectorRef_VM? target ){
    if( ActiveEditMap == null || source == null || target == null || source == target )
      return null;
    if( ActiveEditMap.Linkers.Any( l => l.Source == source && l.Target == target ) )
      return null;
    var linker = new Linker_VM{
      Source  = source,
      Target  = target,
      Pattern = LinkPattern.SetToSet,
      Edge    = EdgeKind.FS
    };
    ActiveEditMap.Linkers.Add( linker );
    SelectLinker( linker );
    Recompute();
    AuthoringChanged?.Invoke();
    return linker;
  }

  /// <summary>
  /// Selecting a linker clears the node selection. Passing null only clears the flag on the
  /// previous linker.
  /// </summary>
  public void SelectLinker( Linker_VM? linker ){
    if( _selectedLinker != null ) _selectedLinker.IsSelected = false;
    SelectedLinker = linker;
    if( linker != null ){
      linker.IsSelected = true;
      SelectedNode      = null;
      ShowProperties    = true;
    }
  }

  /// <summary>
  /// The linker selection is cleared only when a real node is selected, so passing null leaves any
  /// selected linker in place.
  /// </summary>
  public void SelectNode( SelectorRef_VM? node ){
    if( node != null && _selectedLinker != null )
      SelectLinker( null );
    SelectedNode = node;
    if( node != null ) ShowProperties = true;
  }

  public void ClearSelection(){
    SelectLinker( null );
    SelectedNode = null;
  }

  public void RemoveSelectedLinker(){
    if( _selectedLinker == null || ActiveEditMap == null ) return;
    ActiveEditMap.Linkers.Remove( _selectedLinker );
    SelectLinker( null );
    Recompute();
    AuthoringChanged?.Invoke();
  }

  public void RemoveSelectedNode(){
    if( _selectedNode == null || ActiveEditMap == null ) return;
    var node = _selectedNode;
    // The linkers are copied with ToList before removal, so the collection is not changed while it
    // is being enumerated. Attached links go first, so no linker is left pointing at the removed
    // node.
    foreach( var l in ActiveEditMap.Linkers.Where( l => l.Source == node || l.Target == node ).ToList() )
      ActiveEditMap.Linkers.Remove( l );
    ActiveEditMap.Nodes.Remove( node );
    SelectedNode = null;
    Recompute();
    AuthoringChanged?.Invoke();
  }

  public void OnLinkerEdited(){ Recompute(); AuthoringChanged?.Invoke(); }
  public void OnNodeEdited()  { Recompute(); AuthoringChanged?.Invoke(); }

  /// <summary>
  /// Lays out only a map whose nodes all sit at (0,0), so positions that were set before are never
  /// overwritten. Every node is given map.Name as its second input, and results are offset by 20 on
  /// each axis.
  /// </summary>
  private void SeedLayout( MapItem_VM? map ){
    if( map == null || map.Nodes.Count == 0 ) return;
    if( map.Nodes.Any( n => n.CanvasX != 0 || n.CanvasY != 0 ) ) return;

    var inputs = map.Nodes.Select( n => new NetworkLayout.NodeInput( n.Id, map.Name ) ).ToList();
    var edges  = map.Linkers
                    .Where( l => l.Source is not null && l.Target is not null )
                    .Select( l => new NetworkLayout.EdgeInput( l.Source!.Id, l.Target!.Id ) )
                    .ToList();
    var opts   = new NetworkLayout.LayoutOptions( NodeWidth: 172, NodeHeight: 56, ColumnGap: 200, RowGap: 26, LaneGap: 28 );
    var pos    = NetworkLayout.Compute( inputs, edges, opts ).Nodes
                              .ToDictionary( p => p.Id, p => p );
    foreach( var n in map.Nodes )
      if( pos.TryGetValue( n.Id, out var p ) ){ n.CanvasX = p.X + 20; n.CanvasY = p.Y + 20; }
  }

  /// <summary>
  /// The flag merges bursts of changes into one Recompute at Background priority. Without an
  /// application dispatcher, the recompute runs inline.
  /// </summary>
  private void OnMapActiveChanged()
  {
    if( _recomputeQueued ) return;
    _recomputeQueued = true;
    var disp = System.Windows.Application.Current?.Dispatcher;
    if( disp == null ){ _recomputeQueued = false; Recompute(); return; }

    disp.BeginInvoke(new Action(() =>
    {
      _recomputeQueued = false;
      Recompute();
    }), System.Windows.Threading.DispatcherPriority.Background);
  }
  public void Recompute()
  {
    var activeMaps = Maps.Where( m => m.IsActive ).ToList();

    if( _isSetGrain && _drilledSetKey != null )
      BuildDrilledVisuals( _drilledSetKey, activeMaps );
    else if( _isSetGrain )
      BuildSetGrainVisuals( activeMaps );
    else
      BuildActivityGrainVisuals( activeMaps );

    GraphChanged?.Invoke();
  }

  private void BuildActivityGrainVisuals( List<MapItem_VM> activeMaps ){
    var pop      = BuildCompilerPopulation();
    var compiled = DependencyCompiler.Compile( pop,
                                               activeMaps.Select( ToDependencyMap ) );
    // A HashSet result is used as is, and any other sequence is copied.
    var nodeIds  = compiled.NodeIds as HashSet<int> ?? new HashSet<int>( compiled.NodeIds );
    var critical = new HashSet<int>( compiled.CriticalPathIds );
    // Critical highlighting is dropped when more than half the nodes are critical. With 10 nodes,
    // 6 critical clears it while 5 keeps it.
    if( critical.Count > nodeIds.Count * 0.5 ) critical.Clear();
    BuildVisuals( nodeIds, compiled.Edges, critical );
    RunValidation( activeMaps.Count, compiled.Findings );
  }

  private void BuildSetGrainVisuals( List<MapItem_VM> activeMaps ){
    var pop      = BuildCompilerPopulation();
    var compiled = DependencyCompiler.CompileSetGrain( pop, activeMaps.Select( ToDependencyMap ) );
    BuildSetVisuals( compiled, activeMaps );
    RunSetValidation( activeMaps.Count, compiled );
  }

  private void BuildDrilledVisuals( string setKey, List<MapItem_VM> activeMaps ){
    var pop     = BuildCompilerPopulation();
    var drilled = DependencyCompiler.DrillNode( pop, activeMaps.Select( ToDependencyMap ), setKey );
    var members = drilled.MemberIds as HashSet<int> ?? new HashSet<int>( drilled.MemberIds );
    // Members not in _population are removed. No critical path is shown in this view.
    members.RemoveWhere( id => !_population!.ContainsKey( id ) );
    BuildVisuals( members, drilled.InternalEdges, new HashSet<int>() );
    int boundary = drilled.BoundaryEdges.Count;
    var findings = new List<Finding>();
    // Links leaving the group are only counted and reported: 1 gives "1 dependency crosses" and 3
    // gives "3 dependencies cross".
    if( boundary > 0 )
      findings.Add( new Finding{ Severity = FindingSeverity.Info,
        Title  = "Links to other groups",
        Detail = $"{boundary} dependenc{(boundary == 1 ? "y crosses" : "ies cross")} from this group " +
                 $"to neighbouring groups (collapsed). Use ← All groups to see them at group grain." } );
    string summary = $"Group ‘{DrilledSetTitle}’: {members.Count} activit{(members.Count == 1 ? "y" : "ies")} " +
                     $"· {drilled.InternalEdges.Count} internal link{(drilled.InternalEdges.Count == 1 ? "" : "s")} " +
                     $"· {boundary} to other groups";
    // The same summary feeds the validation panel and the status line.
    Validation.Set( summary, findings );
    Status = summary;
  }
}
