using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.MSALInterop;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
	public sealed partial class NetworkMap_VM : Base_VM
	{
		/// <summary>Activity-Type weight: a Ruleset object's weight (0–100%) lives in the
		/// data record of its RWF attribute, as a string or, failing that, a double.</summary>
		static int? ReadRwf(Obj rulesetObj)
		{
			// A missing attribute or data record means the type has no weight, not a weight of
			// zero.
			var rec = rulesetObj?.SystemAtts?.FirstOrDefault(a => a.id == RwfAttId)?.DataRec;
			if (rec == null) return null;
			// The string form wins when it parses. A parsed value of zero or below counts as no
			// weight, and the double is not consulted.
			if (int.TryParse(rec.vString(), out int pct)) return pct > 0 ? pct : (int?)null;
			double d = rec.vDouble();
			// The double fallback is rounded to a whole percent, so 37.6 gives 38. Zero or
			// negative again means no weight.
			return d > 0 ? (int)Math.Round(d) : (int?)null;
		}

		#region Author mode — the dependency-map editor

		/// <summary>
		/// Read the folder tree under a chart root level by level with set-based reads
		/// only (never one read per node). Returns every folder's children keyed by
		/// parent id, documents and Rulesets only, in Sequence order.
		/// </summary>
		private async Task<Dictionary<int, List<Obj>>> PreloadRulesetTreeAsync(int rootId, BuildCtx ctx)
		{
			var childrenByParent = new Dictionary<int, List<Obj>>();
			var frontier = new List<int> { rootId };
			// Only folders are expanded, and each at most once. A folder reachable from two
			// parents, or through a cycle, is read a single time, so the walk always ends.
			var visited = new HashSet<int> { rootId };       // cycle / diamond guard
			int level = 0;

			while (frontier.Count > 0)
			{
				ctx.Ct.ThrowIfCancellationRequested();
				level++;
				// Each pass of this loop is one level of the tree, read with one relation call and
				// one object call however many folders it holds.
				ctx.Report($"Reading activity-type tree — level {level} ({frontier.Count} folder{(frontier.Count == 1 ? "" : "s")})…");
				List<Rel> rels = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.RulesetViewFolders, frontier);
				// Counts folders whose children were requested, including those that turn out to
				// have none.
				ctx.FoldersRead += frontier.Count;
				// An empty relation result means every folder in the frontier is a leaf, so deeper
				// levels cannot exist.
				if (rels.Count == 0) break;                    // no more children — done

				// Non-positive child ids are dropped, and duplicates are removed so each object is
				// fetched once per level.
				var childIds = rels.Select(r => r.idC).Where(id => id > 0).Distinct().ToList();
				var objs = await Tools.AE.GetObjsAsync(childIds);
				var objById = objs.Where(o => o != null).ToDictionary(o => o.id, o => o);

				// Weight reads are batched for all Ruleset objects of this level.
				var rulesets = objById.Values.Where(o => o.A == ObjTypes.ActivityRuleset).ToList();
				// Loading the data records here, once per level, is what lets ReadRwf later find
				// the RWF attribute without its own read.
				if (rulesets.Count > 0)
				{
					ctx.Report($"Reading type weights — level {level} ({rulesets.Count} type{(rulesets.Count == 1 ? "" : "s")})…");
					ctx.Ct.ThrowIfCancellationRequested();
					await Tools.AE.GetSystemDataRecsManyAsync(rulesets);
				}

				var nextFrontier = new List<int>();
				foreach (var grp in rels.GroupBy(r => r.idP))
				{
					// Ordering by Seq, then by id, keeps sibling order stable when two relations
					// share a Seq value.
					var children = grp.OrderBy(r => r.Seq).ThenBy(r => r.idC)
						.Select(r => objById.TryGetValue(r.idC, out var o) ? o : null)
						.Where(o => o != null && (o.A == ObjTypes.Folder
												   || o.A == ObjTypes.ActivityRuleset))
						.ToList();
					// Every parent that has relations gets an entry, even if it is empty after
					// filtering. Children of other object types are discarded here.
					childrenByParent[grp.Key] = children;
					foreach (var c in children)
						if (c.A == ObjTypes.Folder && visited.Add(c.id))
							nextFrontier.Add(c.id);
				}
				frontier = nextFrontier;
			}
			return childrenByParent;
		}

		/// <summary>
		/// Interpret ONE folder's resolved children into build nodes. A folder holding
		/// Rulesets and no sub-folders becomes a single map leaf; otherwise a folder node
		/// is built with a map for its Rulesets (if any) and its sub-folders interpreted
		/// recursively. A folder with nothing beneath it yields null.
		/// </summary>
		private MapBuildNode InterpretFolder(Obj folder, System.Func<bool> budget, BuildCtx ctx,
			IReadOnlyDictionary<int, List<Obj>> tree)
		{
			ctx.Ct.ThrowIfCancellationRequested();
			// A folder absent from the preloaded tree is treated as empty rather than read again.
			List<Obj> children = tree.TryGetValue(folder.id, out var lst) ? lst : new List<Obj>();
			var rsHere = children.Where(o => o.A == ObjTypes.ActivityRuleset).ToList();
			var folderKids = children.Where(o => o.A == ObjTypes.Folder).ToList();

			// A folder holding only Rulesets collapses straight into one leaf map with no folder
			// wrapper around it.
			if (rsHere.Count > 0 && folderKids.Count == 0)
			{
				// When the budget refuses, the leaf is skipped and the folder yields null.
				if (!budget()) return null;
				return MapBuildNode.Leaf(BuildMap(folder, rsHere, ctx));
			}

			var node = MapBuildNode.Folder(folder.D ?? "(folder)");
			// The budget is consulted only when there are Rulesets to build. Sub-folders are still
			// walked even if this map was refused.
			if (rsHere.Count > 0 && budget())
				node.Children.Add(MapBuildNode.Leaf(BuildMap(folder, rsHere, ctx)));
			foreach (var sub in folderKids)
			{
				var child = InterpretFolder(sub, budget, ctx, tree);
				if (child != null) node.Children.Add(child);
			}
			// A folder whose sub-folders all came back null is dropped, so empty branches never
			// reach the tree.
			return node.Children.Count > 0 ? node : null;
		}

		/// <summary>
		/// Build a map from a folder's ordered Rulesets: one Set-grain node per activity
		/// type, chained in order, with the type's weight when it has one. The built map
		/// is IsActive = false; activation happens when a map is resolved.
		/// </summary>
		private MapItem_VM BuildMap(Obj folder, List<Obj> orderedTypes, BuildCtx ctx)
		{
			// The accent comes from the folder name's hash, so maps with the same name share a
			// palette entry.
			var map = new MapItem_VM
			{
				Name = folder.D ?? "(map)",
				AccentHex = MapPalette[Math.Abs((folder.D ?? "").GetHashCode()) % MapPalette.Length],
				IsActive = false,
			};
			bool anyRwf = false;
			SelectorRef_VM previous = null;
			foreach (var rs in orderedTypes)
			{
				var node = new SelectorRef_VM
				{
					Title = rs.D ?? $"type {rs.id}",
					Grain = NodeGrain.Set,
					Note = "activity type",
					SourceObjId = rs.id,
				};
				int? rwf = ReadRwf(rs);
				// The weight is stored as a fraction, so a weight of 40 becomes 0.4.
				if (rwf.HasValue) { node.WeightFactor = rwf.Value / 100.0; anyRwf = true; }
				map.Nodes.Add(node);
				// Each type links only to the one before it, forming a chain in Ruleset order; the
				// first node has no incoming link.
				if (previous != null)
					map.Linkers.Add(new Linker_VM
					{
						Source = previous,
						Target = node,
						Pattern = LinkPattern.SetToSet,
						Edge = EdgeKind.FS,
						MatchKeyName = "object",
					});
				previous = node;
			}
			if (anyRwf) map.ShowWeightFactors = true;
			ctx.MapsBuilt++;
			ctx.Report($"Built “{map.Name}” ({orderedTypes.Count} type{(orderedTypes.Count == 1 ? "" : "s")})");
			return map;
		}

		/// <summary>
		/// Resolve the active edit map: Activity-Type nodes, scope nodes, bound activity
		/// nodes and title nodes each resolve their members and status, dragged-in
		/// activities are merged, shared objects linked, and the map becomes the active canvas.
		/// </summary>
		public async Task ResolveActiveMapAsync(IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
		{
			void Report(string status, ref (IProgress<NetworkMapBuildProgress> p, int totalBoxes, int doneBoxes, int activities) c)
				=> c.p?.Report(new NetworkMapBuildProgress(status, $"{c.doneBoxes}/{c.totalBoxes} box{(c.totalBoxes == 1 ? "" : "es")} · {c.activities} activit{(c.activities == 1 ? "y" : "ies")}"));
			var state = (progress, totalBoxes: 0, doneBoxes: 0, activities: 0);
			var map = ActiveEditMap;
			// The _resolving flag stops a second resolve from starting while one is running. It is
			// cleared in finally, so a failure or cancel does not leave it stuck.
			if (map == null || _resolving) return;
			// Hydration runs before the nodes are classified, because the classification reads
			// SavedScopeIds, MemberIds and the other loaded node state.
			await EnsureHydratedAsync(map);

			// Activity-Type nodes only — id>0 excludes default selector items.
			var typeNodes = map.Nodes.Where(n => n.SourceObjId > 0 && !n.IsGate).ToList();
			// Scope nodes only take nodes without a SourceObjId, so a node with both is resolved
			// as a type node.
			var scopeNodes = map.Nodes.Where(n => n.SourceObjId <= 0 && n.SavedScopeIds.Any(s => s > 0) && !n.IsGate).ToList();
			// Bound definite-activity nodes (no SourceObjId, no saved scope) that already
			// carry member ids — resolve those members in-map.
			var idBoundNodes = map.Nodes.Where(n => n.SourceObjId <= 0 && !n.SavedScopeIds.Any(s => s > 0)
				&& !n.IsGate && n.MemberIds.Any(id => id > 0)).ToList();
			// Title matching is the last resort: a node qualifies only when it has no type, saved
			// scope, pending scope, pivot origin or member ids.
			var titleNodes = map.Nodes.Where(n => n.SourceObjId <= 0 && !n.SavedScopeIds.Any(s => s > 0)
				&& n.PendingScopes.Count == 0 && !n.FromPivot && !n.IsGate
				&& !string.IsNullOrWhiteSpace(n.Title) && !n.MemberIds.Any(id => id > 0)).ToList();
			if (typeNodes.Count == 0 && scopeNodes.Count == 0 && idBoundNodes.Count == 0 && titleNodes.Count == 0)
			{
				// Dragged-in group boxes carry AddedActivityIds, so their members still resolve.
				if (!map.Nodes.Any(n => n.AddedActivityIds.Any(a => a > 0)))
				{
					Status = "Nothing to resolve — drop activity groups from the Pivot Trees panel, or pick an Activity-Type map.";
					return;
				}
			}
			// Dragged-in activities are not counted as boxes, so the progress total can be zero
			// while resolution still proceeds.
			state.totalBoxes = typeNodes.Count + scopeNodes.Count + idBoundNodes.Count + titleNodes.Count;
			state.doneBoxes = 0; state.activities = 0;
			_resolving = true;
			Status = "Resolving activities for '" + map.Name + "'…";
			try
			{
				Report("Reading live activity states…", ref state);
				// The live-state lookup is built before any node is resolved.
				BuildLiveStateLookup();
				foreach (var node in typeNodes)
				{
					ct.ThrowIfCancellationRequested();
					Report("Reading activities for “" + node.Title + "”…", ref state);
					await ResolveTypeNodeAsync(node);
					state.doneBoxes++;
					state.activities += node.MemberIds.Count;
				}
				// Group scopes: the node's saved scope ids resolve through the scope APIs.
				foreach (var node in scopeNodes)
				{
					ct.ThrowIfCancellationRequested();
					Report("Resolving “" + node.Title + "”…", ref state);
					await ResolveScopeNodeAsync(node, ct);
					state.doneBoxes++;
					state.activities += node.MemberIds.Count;
				}
				// Bound activity nodes: the activities already on the node get live status.
				if (idBoundNodes.Count > 0)
				{
					Report("Reading bound activities…", ref state);
					await ResolveBoundActivityNodesAsync(idBoundNodes);
					state.doneBoxes += idBoundNodes.Count;
					state.activities += idBoundNodes.Sum(n => n.MemberIds.Count(id => id > 0));
				}
				// Plain activity groups match by normalised activity name.
				if (titleNodes.Count > 0)
				{
					Report("Matching activities by name…", ref state);
					await ResolveTitleNodesAsync(titleNodes, ct);
					state.doneBoxes += titleNodes.Count;
					state.activities += titleNodes.Sum(n => n.MemberIds.Count);
				}
				// Dragged-in activities merge into every node's members.
				foreach (var n in map.Nodes)
				{
					ct.ThrowIfCancellationRequested();
					await ResolveAddedActivitiesAsync(n);
				}
				ct.ThrowIfCancellationRequested();
				Report("Linking shared objects…", ref state);
				// Shared-object linking needs the final member lists, so it comes after every
				// member source has been merged.
				await ResolveSharedObjectKeysAsync(typeNodes);
				Report("Composing network…", ref state);
				DeactivateSampleMaps();
				map.IsActive = true;
				// The resolved map opens at activity grain and undrilled. The raised notifications
				// let bindings that depend on those fields re-read them.
				_isSetGrain = false; _drilledSetKey = null;
				RaisePropertyChanged(nameof(IsSetGrain));
				RaisePropertyChanged(nameof(IsActivityGrain));
				RaisePropertyChanged(nameof(IsDrilled));
				RaisePropertyChanged(nameof(CanvasHeading));
				IsAuthorMode = false;
				Recompute();
				AuthoringChanged?.Invoke();
				int activities = typeNodes.Sum(n => n.MemberIds.Count) + scopeNodes.Sum(n => n.MemberIds.Count) + titleNodes.Sum(n => n.MemberIds.Count);
				Status = $"Resolved '{map.Name}': {activities} activities, status-coloured.";
			}
			catch (OperationCanceledException) { Status = "Resolve cancelled."; }
			catch (Exception ex)
			{
				Display.Notify("Dependency Map", "Could not resolve activities: " + ex.Message, Display2.Category.Error);
				Status = "Resolve failed — see notification.";
			}
			finally { _resolving = false; }
		}

		/// <summary>Resolve one Activity-Type node: fetch its activities, store a live
		/// population entry per activity keyed by id with its state and identity Key,
		/// and set the node's completion roll-up.</summary>
		private async Task ResolveTypeNodeAsync(SelectorRef_VM node)
		{
			// Clearing first makes a re-resolve replace members instead of appending duplicates.
			node.MemberIds.Clear();
			// Tier-1 read scoped by the node's own activity-type object (rel 36),
			// over object type 611.
			var tier1 = await Tools.AE.GetTier1ForApiAsync(
				(int)RelTypes.ActivityRuleset_ActivityInstance, 0, node.SourceObjId, 0,
				new List<int> { (int)ObjTypes.ActivityInstance }, null, null);
			int cnt = 0;
			foreach (var pair in tier1 ?? new List<Tier1>())
			{
				var act = pair.o1;
				if (act == null) continue;
				// At most 25 activities are taken per type, in the order the read returns them.
				// Null entries are skipped and do not count toward the cap.
				if (cnt >= 25) break;   // safety cap
				int id = act.id;
				// Objects that are not ActivityInstance get state 0.
				int state = (int?)(act as ActivityInstance)?.C ?? 0;
				_population[id] = new SampleActivity
				{
					Id = id,
					Title = act.D ?? $"#{id}",
					Discipline = node.Title,
					State = state,
					Key = ObjectKeyFromTitle(act.D),
				};
				node.MemberIds.Add(id);
				cnt++;
			}
			node.Note = null;
			// The roll-up is the percentage of members in a complete state; 3 complete out of 4
			// gives 75.
			node.RollupPercent = node.MemberIds.Count == 0 ? 0
				: 100.0 * node.MemberIds.Count(i =>
					IsCompleteState(_population.TryGetValue(i, out var a) ? a.State : 0)) / node.MemberIds.Count;
		}

		/// <summary>In-map resolution of bound definite-activity nodes: their members are
		/// already on the node; one batched objs fetch refreshes each status, the members
		/// enter the live population, and the node is styled by its first member's state.</summary>
		private async Task ResolveBoundActivityNodesAsync(List<SelectorRef_VM> nodes)
		{
			// Ids shared between nodes are fetched once.
			var ids = nodes.SelectMany(n => n.MemberIds).Where(id => id > 0).Distinct().ToList();
			if (ids.Count == 0) return;
			var objs = await Tools.AE.GetObjsAsync(ids);
			var byId = objs.Where(o => o != null).ToDictionary(o => o.id, o => o);
			var grouped = App.CurrentScopeContainer?.GroupedActivityStates;
			foreach (var node in nodes)
			{
				int total = 0, complete = 0, best = -1;
				foreach (int id in node.MemberIds.Where(id => id > 0))
				{
					// A member that was not returned, or is not an ActivityInstance, gets state 0.
					int curState = byId.TryGetValue(id, out var o) && o is ActivityInstance a ? (int)a.C : 0;
					// Only the first member's state sets the node's style, even when later members
					// differ.
					if (best < 0) best = curState;
					_population[id] = new SampleActivity { Id = id, Title = node.Title, Discipline = "", State = curState };
					total++;
					if (IsCompleteState(curState)) complete++;
				}
				node.RollupPercent = total == 0 ? 0 : 100.0 * complete / total;
				ApplyStatusStyle(node, best, grouped);
			}
		}

		/// <summary>Style a node by an activity state — the first grouped state whose
		/// included states contain it gives the colour and name. No colour when the
		/// state is unknown, so empty tints stay neutral.</summary>
		private static void ApplyStatusStyle(SelectorRef_VM node, int stateId,
			List<ActivityStateForAppScope> grouped)
		{
			var row = stateId < 0 ? null
				: grouped?.FirstOrDefault(g => g.included_states != null && g.included_states.Contains(stateId));
			if (row == null) { node.StatusHex = null; node.StatusName = null; return; }
			// Components are written as two-digit hex, so 255, 128, 0 gives "#FF8000".
			node.StatusHex = $"#{row.colorR:X2}{row.colorG:X2}{row.colorB:X2}";
			node.StatusName = !string.IsNullOrWhiteSpace(row.short_name) ? row.short_name : row.short_name_default;
		}

		/// <summary>Plain activity groups resolve by NORMALISED name. One walk through the
		/// plan tree collects the live activities with the wanted titles; each node then
		/// matches by equality. Batched once for all such nodes.</summary>
		private async Task ResolveTitleNodesAsync(List<SelectorRef_VM> titleNodes, CancellationToken ct)
		{
			var root = App.Proj_or_TeamAE();
			if (root == null) return;
			// Titles that normalise to empty are never searched for.
			var wanted = new HashSet<string>(titleNodes.Select(n => NormaliseTitle(n.Title)).Where(t => t.Length > 0));
			var liveByTitle = new Dictionary<string, (int, int)>(StringComparer.Ordinal);
			await CollectLiveActivitiesByTitleAsync(root.id, wanted, liveByTitle, new HashSet<int>(), null, ct);
			foreach (var node in titleNodes)
			{
				node.MemberIds.Clear();
				string key = NormaliseTitle(node.Title);
				// A title with no live match leaves the node empty with a roll-up of 0.
				if (!liveByTitle.TryGetValue(key, out var hit)) { node.RollupPercent = 0; continue; }
				// Each title maps to a single activity, so these nodes hold one member and roll up
				// to either 0 or 100.
				node.MemberIds.Add(hit.Item1);
				_population[hit.Item1] = new SampleActivity { Id = hit.Item1, Title = node.Title, Discipline = "", State = hit.Item2 };
				node.RollupPercent = IsCompleteState(hit.Item2) ? 100 : 0;
			}
		}
		#endregion

		async Task ResolveNodeMembersAsync(SelectorRef_VM node, CancellationToken ct)
		{
			if (node.IsGate) return;   // gates have no members
			// A type id takes precedence over saved scopes, matching the order used in
			// ResolveActiveMapAsync.
			if (node.SourceObjId > 0) await ResolveTypeNodeAsync(node);
			else if (node.SavedScopeIds.Any(s => s > 0)) await ResolveScopeNodeAsync(node, ct);
			// A dragged-in activity group resolves the same whatever the saved node is.
			await ResolveAddedActivitiesAsync(node);
		}
	}
}
