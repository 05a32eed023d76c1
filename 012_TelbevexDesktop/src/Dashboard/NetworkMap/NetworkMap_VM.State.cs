using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Desktop.WBS.Network;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
	/// <summary>
	/// The view model's state: the maps, the active edit map and selection, the composed network
	/// the panel draws, and the map-level commands of the browser tree.
	/// </summary>
	public sealed partial class NetworkMap_VM : Base_VM
	{
		/// <summary>A scope node reads at most this many member activities (all its saved scopes together).</summary>
		private const int ScopeMemberCap = 50;

		/// <summary>The Activity Type's RWF (weight) system attribute.</summary>
		private const int RwfAttId = 1046;

		/// <summary>At most this many maps are built from the Activity Types in one run.</summary>
		private const int MaxBuiltMaps = 500;

		public NetworkMap_VM()
		{
			MapTreeCore = new NetworkMapTreeCore_VM(this);
			MapTreeCore.EnsureMyMapsRoot();
		}

		// ── state ───────────────────────────────────────────────────────────────

		/// <summary>Live activities by id: what the compiler and the visuals read.</summary>
		private readonly Dictionary<int, SampleActivity> _population = new();
		/// <summary>Set key → synthetic box id of the set-grain drawing.</summary>
		private readonly Dictionary<string, int> _setSyntheticId = new();
		private readonly List<MapTreeNode_VM> _cutBuffer = new();
		private readonly Dictionary<int, string> _scopeBreadcrumbCache = new();
		private readonly HashSet<int> _scopeBreadcrumbFetching = new();
		private readonly HashSet<int> _activityTitleFetching = new();
		/// <summary>State id → (colour, icon) of the current project's grouped states.</summary>
		private Dictionary<int, (string color, string icon)> _liveStateLook;
		private bool _persisting;
		private bool _resolving;
		private bool _recomputeQueued;
		private bool _isSetGrain;
		private string _drilledSetKey;
		private SelectorRef_VM _selectedNode;
		private Linker_VM _selectedLinker;

		/// <summary>Raised after the composed network (Nodes, Edges, Lanes) is rebuilt.</summary>
		public event Action GraphChanged;

		/// <summary>Raised when the active edit map's cards or links change.</summary>
		public event Action AuthoringChanged;

		public NetworkMapTreeCore_VM MapTreeCore { get; }

		/// <summary>Every map known to the page: saved maps once loaded, plus new and imported ones.</summary>
		public ObservableCollection<MapItem_VM> Maps { get; } = new();

		public ObservableCollection<NetworkNodeVisual> Nodes { get; } = new();
		public ObservableCollection<NetworkEdgeVisual> Edges { get; } = new();
		public ObservableCollection<NetworkLaneVisual> Lanes { get; } = new();

		public double CanvasWidth { get => _canvasWidth; private set { _canvasWidth = value; RaisePropertyChanged(nameof(CanvasWidth)); } }
		private double _canvasWidth = 100;

		public double CanvasHeight { get => _canvasHeight; private set { _canvasHeight = value; RaisePropertyChanged(nameof(CanvasHeight)); } }
		private double _canvasHeight = 100;

		public ValidationReport_VM Validation { get; } = new();

		public string Status { get => _status; set { _status = value; RaisePropertyChanged(nameof(Status)); } }
		private string _status = "";

		/// <summary>The map being edited on the author canvas.</summary>
		public MapItem_VM ActiveEditMap
		{
			get => _activeEditMap;
			set
			{
				if (_activeEditMap == value) return;
				_activeEditMap = value;
				ClearSelection();
				RaisePropertyChanged(nameof(ActiveEditMap));
				RaisePropertyChanged(nameof(CanvasHeading));
				AuthoringChanged?.Invoke();
			}
		}
		private MapItem_VM _activeEditMap;

		public SelectorRef_VM SelectedNode
		{
			get => _selectedNode;
			set
			{
				_selectedNode = value;
				RaisePropertyChanged(nameof(SelectedNode));
				RefreshContentsRows();
			}
		}

		public Linker_VM SelectedLinker
		{
			get => _selectedLinker;
			set { _selectedLinker = value; RaisePropertyChanged(nameof(SelectedLinker)); }
		}

		/// <summary>The Properties tab shows the selected node or linker.</summary>
		public bool ShowProperties { get => _showProperties; set { _showProperties = value; RaisePropertyChanged(nameof(ShowProperties)); } }
		private bool _showProperties;

		/// <summary>The sources of the selected node, one row each.</summary>
		public ObservableCollection<NodeSourceRow> SelectedNodeSources { get; } = new();

		/// <summary>The activities added to the selected node by hand, one row each.</summary>
		public ObservableCollection<NodeActivityRow> SelectedNodeActivities { get; } = new();

		/// <summary>Author mode edits the active map; resolved mode shows the composed network.</summary>
		public bool IsAuthorMode
		{
			get => _isAuthorMode;
			set
			{
				_isAuthorMode = value;
				RaisePropertyChanged(nameof(IsAuthorMode));
				RaisePropertyChanged(nameof(IsResolvedMode));
				RaisePropertyChanged(nameof(CanvasHeading));
			}
		}
		private bool _isAuthorMode = true;

		public bool IsResolvedMode => !_isAuthorMode;

		/// <summary>Set grain draws one box per group; activity grain one box per activity.</summary>
		public bool IsSetGrain
		{
			get => _isSetGrain;
			set
			{
				if (_isSetGrain == value) return;
				_isSetGrain = value;
				_drilledSetKey = null;
				RaisePropertyChanged(nameof(IsSetGrain));
				RaisePropertyChanged(nameof(IsActivityGrain));
				RaisePropertyChanged(nameof(IsDrilled));
				RaisePropertyChanged(nameof(CanvasHeading));
				Recompute();
			}
		}

		public bool IsActivityGrain => !_isSetGrain;

		public bool IsDrilled => _drilledSetKey != null;

		public string DrilledSetTitle { get => _drilledSetTitle; set { _drilledSetTitle = value; RaisePropertyChanged(nameof(DrilledSetTitle)); RaisePropertyChanged(nameof(CanvasHeading)); } }
		private string _drilledSetTitle = "";

		/// <summary>What the canvas shows: the map being edited, the drilled group, or the active maps.</summary>
		public string CanvasHeading
		{
			get
			{
				if (IsDrilled) return "Group ‘" + DrilledSetTitle + "’";
				if (_isAuthorMode) return ActiveEditMap?.CurrentName ?? "No map open";
				int active = Maps.Count(m => m.IsActive);
				return $"{active} active map{(active == 1 ? "" : "s")}";
			}
		}

		/// <summary>A free "Map N" name for a new map.</summary>
		public string SuggestedNewMapName
		{
			get
			{
				int n = Maps.Count + 1;
				while (Maps.Any(m => string.Equals(m.Name, $"Map {n}", StringComparison.OrdinalIgnoreCase))) n++;
				return $"Map {n}";
			}
		}

		// ── map registry ────────────────────────────────────────────────────────

		public void RegisterMap(MapItem_VM map)
		{
			if (map == null || Maps.Contains(map)) return;
			map.ActiveChanged += OnMapActiveChanged;
			Maps.Add(map);
		}

		public void UnregisterMap(MapItem_VM map)
		{
			if (map == null) return;
			map.ActiveChanged -= OnMapActiveChanged;
			Maps.Remove(map);
			if (ActiveEditMap == map) ActiveEditMap = null;
		}

		/// <summary>Sample maps leave the composition when a real map is resolved.</summary>
		private void DeactivateSampleMaps()
		{
			foreach (var m in Maps.Where(m => m.IsSample)) m.SetActiveQuiet(false);
		}

		/// <summary>Adds an unsaved map under "My maps" without opening it.</summary>
		private void AddToMyMaps(MapItem_VM map)
		{
			RegisterMap(map);
			var leaf = MapTreeNode_VM.MapLeaf(map);
			var myMaps = MapTreeCore.EnsureMyMapsRoot();
			leaf.ParentNode = myMaps;
			myMaps.Children.Add(leaf);
			myMaps.IsExpanded = true;
		}

		/// <summary>Starts a new, unsaved map under "My maps" and opens it for editing.</summary>
		public MapItem_VM NewMap(string name)
		{
			var map = new MapItem_VM
			{
				Name = string.IsNullOrWhiteSpace(name) ? SuggestedNewMapName : name.Trim(),
				AccentHex = MapPalette[Maps.Count % MapPalette.Length],
			};
			AddToMyMaps(map);
			ActiveEditMap = map;
			IsAuthorMode = true;
			Status = "New map '" + map.Name + "' — unsaved until you Save.";
			return map;
		}

		/// <summary>Adds the map of a JSON document under "My maps", unsaved.</summary>
		public MapItem_VM ImportMapFromJson(string json)
		{
			var map = NetworkMapJson.FromJson(json);
			AddToMyMaps(map);
			Status = "Imported '" + map.Name + "' — unsaved until you Save.";
			return map;
		}

		/// <summary>Reads the node details of a map loaded header-only.</summary>
		public async Task EnsureHydratedAsync(MapItem_VM map, IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
		{
			if (map == null || map.IsHydrated) return;
			await NetworkMapStore.HydrateNodeAttsAsync(map, progress, ct);
		}

		/// <summary>Opens the active map on the author canvas.</summary>
		public void RefreshActiveMapVisuals()
		{
			SeedLayout(ActiveEditMap);
			IsAuthorMode = true;
			RaisePropertyChanged(nameof(CanvasHeading));
			AuthoringChanged?.Invoke();
			Recompute();
		}

		public void OnNodeWeightEdited() => OnNodeEdited();

		public Task OpenSelectedNodeSpreadsheetAsync() => OpenScopeSpreadsheetAsync(_selectedNode);

		private void SetComposedStatus(string summary) => Status = summary;

		/// <summary>Refills the source and activity rows of the selected node.</summary>
		private void RefreshContentsRows()
		{
			SelectedNodeSources.Clear();
			SelectedNodeActivities.Clear();
			var node = _selectedNode;
			if (node == null) return;
			foreach (var id in node.SavedScopeIds.Where(s => s > 0)) SelectedNodeSources.Add(new NodeSourceRow { ScopeId = id });
			foreach (var ss in node.PendingScopes) SelectedNodeSources.Add(new NodeSourceRow { Pending = ss });
			foreach (var id in node.AddedActivityIds) SelectedNodeActivities.Add(new NodeActivityRow { Id = id });
		}

		// ── resolving helpers ───────────────────────────────────────────────────

		/// <summary>Trimmed, inner whitespace collapsed, case folded; "" for no title.</summary>
		private static string NormaliseTitle(string title)
			=> string.IsNullOrWhiteSpace(title) ? ""
				: string.Join(" ", title.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();

		private static int TreeNodeObjId(MapTreeNode_VM n) => PlanIdOf(n);

		/// <summary>The work package (rel-53 parent) of an activity, or 0.</summary>
		private static Task<int> ParentWorkPackageIdAsync(int activityId) => GetParentWorkPackageIdAsync(activityId);

		/// <summary>Merges the activities dragged onto a node into its members and the population.</summary>
		private async Task ResolveAddedActivitiesAsync(SelectorRef_VM node)
		{
			var ids = node.AddedActivityIds.Where(id => id > 0).Distinct().ToList();
			if (ids.Count == 0) return;
			var missing = ids.Where(NeedsTitleFetch).ToList();
			if (missing.Count > 0)
			{
				var objs = await Tools.AE.GetObjsAsync(missing);
				foreach (var o in objs.Where(o => o != null))
					_population[o.id] = new SampleActivity { Id = o.id, Title = o.D ?? $"#{o.id}", Discipline = node.Title, State = (int?)(o as ActivityInstance)?.C ?? 0 };
			}
			foreach (var id in ids)
				if (_population.ContainsKey(id) && !node.MemberIds.Contains(id)) node.MemberIds.Add(id);
		}

		/// <summary>Walks the Activity-Type folder tree under <paramref name="parentId"/> (rel 61) and
		/// records, per wanted normalised title, the first live activity carrying it with its state.</summary>
		private async Task CollectLiveActivitiesByTitleAsync(int parentId, HashSet<string> wanted,
			Dictionary<string, (int, int)> liveByTitle, HashSet<int> visited,
			IProgress<NetworkMapBuildProgress> progress, CancellationToken ct)
		{
			if (parentId <= 0 || !visited.Add(parentId) || liveByTitle.Count >= wanted.Count) return;
			ct.ThrowIfCancellationRequested();
			var rels = await Tools.AE.GetRelChildMatchesAsync((int)Telbevex.Base.Rel.RelTypes.RulesetViewFolders, new List<int> { parentId });
			var childIds = rels.Select(r => r.idC).Where(id => id > 0).Distinct().ToList();
			if (childIds.Count == 0) return;
			var children = (await Tools.AE.GetObjsAsync(childIds)).Where(o => o != null).ToList();
			foreach (var rs in children.Where(o => o.A == ObjTypes.ActivityRuleset))
			{
				ct.ThrowIfCancellationRequested();
				progress?.Report(new NetworkMapBuildProgress("Matching activities by name…", rs.D ?? ""));
				var tier1 = await Tools.AE.GetTier1ForApiAsync((int)Telbevex.Base.Rel.RelTypes.ActivityRuleset_ActivityInstance, 0, rs.id, 0, new List<int> { (int)ObjTypes.ActivityInstance }, null, null);
				foreach (var act in (tier1 ?? new List<Telbevex.Base.CompositeObjects.Tier1>()).Select(t => t.o1).Where(o => o != null))
				{
					string key = NormaliseTitle(act.D);
					if (wanted.Contains(key) && !liveByTitle.ContainsKey(key))
						liveByTitle[key] = (act.id, (int?)(act as ActivityInstance)?.C ?? 0);
				}
				if (liveByTitle.Count >= wanted.Count) return;
			}
			foreach (var folder in children.Where(o => o.A == ObjTypes.Folder))
				await CollectLiveActivitiesByTitleAsync(folder.id, wanted, liveByTitle, visited, progress, ct);
		}

		// ── browser tree: paste, build and reorganise ───────────────────────────

		/// <summary>Moves the cut maps and folders under <paramref name="container"/>.</summary>
		public async Task PasteIntoAsync(MapTreeNode_VM container)
		{
			Obj owner = App.Proj_or_TeamAE();
			if (owner == null || container == null) return;
			if (_cutBuffer.Count == 0) { Status = "Nothing to paste — cut a map or folder first."; return; }
			int parentId = ContainerParentId(container, owner.id);
			if (parentId <= 0) { Status = "Paste into the Saved-maps root or a folder."; return; }
			// A folder cannot move into itself or beneath itself.
			var items = _cutBuffer.Where(n => !IsSameOrDescendant(n, container)).ToList();
			var ids = items.Select(TreeNodeObjId).Where(id => id > 0).ToList();
			if (ids.Count == 0) { Status = "Nothing to paste there."; return; }
			try
			{
				await NetworkMapStore.MoveAsync(parentId, ids);
				foreach (var n in items)
				{
					FindParentCollection(n)?.Remove(n);
					n.ParentNode = container;
					container.Children.Add(n);
				}
				container.IsExpanded = true;
				_cutBuffer.Clear();
				Status = $"Moved {items.Count} item{(items.Count == 1 ? "" : "s")} into '{container.Name}'.";
			}
			catch (Exception ex) { Display.Notify("Dependency Map", "Could not paste: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
		}

		/// <summary>Reads the Activity-Type tree, builds one map per folder of types, saves every map
		/// and files them in a folder tree named <paramref name="rootName"/>.</summary>
		public async Task BuildFromActivityTypesAsync(string rootName, IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
		{
			Obj owner = App.Proj_or_TeamAE();
			if (owner == null) { Status = "No project in context."; return; }
			if (_persisting) return;
			_persisting = true;
			var ctx = new BuildCtx { Progress = progress, Ct = ct };
			try
			{
				var tree = await PreloadRulesetTreeAsync(owner.id, ctx);
				var built = InterpretFolder(owner, () => ctx.MapsBuilt < MaxBuiltMaps, ctx, tree);
				if (built == null) { Status = "No Activity Types found to build maps from."; return; }
				var root = MapBuildNode.Folder(string.IsNullOrWhiteSpace(rootName) ? "Activity Types" : rootName.Trim());
				if (built.IsFolder) root.Children.AddRange(built.Children); else root.Children.Add(built);
				var maps = root.AllMaps().ToList();
				ctx.Report($"Saving {maps.Count} map{(maps.Count == 1 ? "" : "s")}…");
				var saved = await NetworkMapStore.SaveManyMapsAsync(maps, owner.id, progress, ct);
				ctx.Report("Filing the maps into folders…");
				await NetworkMapStore.PersistFolderTreeAsync(root, owner.id, ct);
				_persisting = false;
				await LoadSavedMapsAsync();
				Status = $"Built and saved {saved.MapsSaved} map{(saved.MapsSaved == 1 ? "" : "s")} ({saved.NodesSaved} nodes · {saved.EdgesSaved} links) from the Activity Types." +
					(saved.Failures > 0 ? $" ⚠ {saved.Failures} write(s) failed." : "");
			}
			catch (OperationCanceledException) { Status = "Build cancelled."; }
			catch (Exception ex)
			{
				Display.Notify("Dependency Map", "Could not build maps from the Activity Types: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
				Status = "Build failed — see notification.";
			}
			finally { _persisting = false; }
		}

		/// <summary>Re-derives the folder tree from the Activity Types and files the saved maps into
		/// it by name; no map is created or changed.</summary>
		public async Task ReorganiseSavedMapsIntoFoldersAsync(string rootName, IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
		{
			Obj owner = App.Proj_or_TeamAE();
			if (owner == null) { Status = "No project in context."; return; }
			if (_persisting) return;
			_persisting = true;
			var ctx = new BuildCtx { Progress = progress, Ct = ct };
			try
			{
				var savedByName = (await NetworkMapStore.LoadOwnerMapIndexAsync(owner.id))
					.GroupBy(m => m.Name ?? "").ToDictionary(g => g.Key, g => g.First().Id);
				var tree = await PreloadRulesetTreeAsync(owner.id, ctx);
				var built = InterpretFolder(owner, () => true, ctx, tree);
				var root = MapBuildNode.Folder(string.IsNullOrWhiteSpace(rootName) ? "Work Classes" : rootName.Trim());
				if (built != null) { if (built.IsFolder) root.Children.AddRange(built.Children); else root.Children.Add(built); }
				int filed = Refile(root, savedByName);
				ctx.Report("Replacing the folder tree…");
				await NetworkMapStore.ClearFolderTreeAsync(owner.id, ct);
				await NetworkMapStore.PersistFolderTreeAsync(root, owner.id, ct);
				_persisting = false;
				await LoadSavedMapsAsync();
				Status = $"Filed {filed} saved map{(filed == 1 ? "" : "s")} under '{root.Name}'.";
			}
			catch (OperationCanceledException) { Status = "Reorganise cancelled."; }
			catch (Exception ex)
			{
				Display.Notify("Dependency Map", "Could not reorganise the maps: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
				Status = "Reorganise failed — see notification.";
			}
			finally { _persisting = false; }
		}

		/// <summary>Points each built leaf at the saved map of the same name (dropping leaves with
		/// none) and returns how many leaves remain.</summary>
		private static int Refile(MapBuildNode node, IReadOnlyDictionary<string, int> savedByName)
		{
			int filed = 0;
			for (int i = node.Children.Count - 1; i >= 0; i--)
			{
				var c = node.Children[i];
				if (c.IsFolder) { filed += Refile(c, savedByName); continue; }
				if (c.Map != null && savedByName.TryGetValue(c.Map.Name ?? "", out int id)) { c.Map.PersistId = id; filed++; }
				else node.Children.RemoveAt(i);
			}
			return filed;
		}
	}
}
