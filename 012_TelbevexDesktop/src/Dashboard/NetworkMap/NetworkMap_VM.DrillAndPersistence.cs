using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Prism.Commands;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
    public sealed partial class NetworkMap_VM : Telbevex.WpfInterop.Base_VM
    {
        /// <summary>Async parity with desktop ScopeSelectorControl.CreateSelectorRefAsync: re-reads saved-scope
        /// membership + live node-state grouping.</summary>
        private async Task ResolveScopeNodeAsync(SelectorRef_VM node, CancellationToken ct = default)
        {
            // Clearing first means a re-resolve rebuilds membership from scratch instead of
            // appending to the previous run, so counts and the rollup never double up.
            node.MemberIds.Clear();
            // Each entry is a project-assembled scope (order-id range, or — for a project draw
            // meta-scope — the whole top-children range). OR-combined + capped 50 (HTML parity).
            foreach (int sid in node.SavedScopeIds.Where(s => s > 0))
            {
                // The cap applies across all saved scopes together, so once earlier scopes fill
                // it, later scopes are never read at all.
                if (node.MemberIds.Count >= ScopeMemberCap) break;
                ct.ThrowIfCancellationRequested();
                SavedScope ss = new SavedScope { id = sid };
                // System attributes must be loaded onto the scope before the filter is populated
                // from it; the filter reads its criteria from them.
                ss.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(ss);
                PivotTreeFilter f = App.CurrentScopeContainer.GetNewPivotTreeFilter();
                f.PopulateFromSavedScope(ss);
                // The pivot table is a temporary server table; the finally below drops it even
                // when reading activities throws or is cancelled.
                string tempRef = await Tools.AE.BuildPivotTableAsync(f);
                try
                {
                    // A null result is treated as an empty scope, so that scope adds nothing and
                    // the loop moves on.
                    var acts = await Tools.AE.GetPivotActivitiesAsync(tempRef, ScopeMemberCap) ?? new List<Telbevex.Base.DataResults.spPivot_Activities2_Row>();
                    foreach (var a in acts)
                    {
                        // Checked per row as well as per scope, so a scope that returns more rows
                        // than remain under the cap stops mid-list.
                        if (node.MemberIds.Count >= ScopeMemberCap) break;
                        int id = a.id;
                        // An activity present in more than one scope is counted once; its first
                        // scope's entry in _population is kept for this node.
                        if (node.MemberIds.Contains(id)) continue;
                        // _population is shared across nodes, so a later node resolving the same
                        // id overwrites Title, Discipline and State with its own values.
                        _population[id] = new SampleActivity
                        {
                            Id = id,
                            Title = a.D ?? ("#" + id),
                            Discipline = node.Title,
                            State = (int)a.C,
                            Key = ObjectKeyFromTitle(a.D) // title-derived fallback; book structure id xo: refined after _population is built
                        };
                        // Membership and the _population entry are written together; the rollup
                        // below indexes _population by every member id and relies on that pairing.
                        node.MemberIds.Add(id);
                    }
                }
                finally { await Tools.AE.DropTempTableAsync(tempRef); }
            }
            node.Note = null;
            // Example: 50 members of which 20 are in a complete state give 100.0 * 20 / 50 = 40.
            // An empty node yields 0 rather than dividing by zero.
            node.RollupPercent = node.MemberIds.Count == 0 ? 0
                : 100.0 * node.MemberIds.Count(i => IsCompleteState(_population[i].State)) / node.MemberIds.Count;

            // Only the first positive saved-scope id feeds the state counts, so with several
            // scopes the summary reflects that one scope, not the combined membership.
            int firstSaved = node.SavedScopeIds.FirstOrDefault(s => s > 0);
            if (firstSaved > 0)
            {
                try
                {
                    var counts = await Tools.AE.RefreshSavedScopeStateCountAsync(firstSaved);   // UI sibling: refresh + read back
                    var grouped = App.CurrentScopeContainer?.GroupedActivityStates;
                    // StateCount and StateSummary are left as they were unless both the counts and
                    // the grouping are non-empty, so an empty reply never blanks an earlier
                    // summary.
                    if (counts.Count > 0 && grouped != null && grouped.Count > 0)
                    {
                        node.StateCount = counts;
                        node.StateSummary = PivotNode_VM.GetGroupedStateCounts(counts, grouped);
                    }
                }
                catch { /* non-fatal — leaf still displays */ }
            }
        }

        /// <summary>Refresh the per-state colour/icon cache from the current project context.</summary>
        private void BuildLiveStateLookup()
        {
            // A fresh dictionary is built and swapped in at the end, so readers never see a
            // half-filled lookup.
            var look = new Dictionary<int, (string color, string icon)>();
            Project p = App.Proj_or_TeamAE() as Project;
            // Both branches call the same method; with no project in context it is given null.
            foreach (var s in p != null ? ActivityStateForAppScope.GetStates_PC_AE(p, true) : ActivityStateForAppScope.GetStates_PC_AE(null, true))
            {
                // Each channel is formatted as two uppercase hex digits, e.g. R=255, G=128, B=0
                // gives "#FF8000".
                string rgb = $"#{s.colorR:X2}{s.colorG:X2}{s.colorB:X2}";
                string pngPath = Telbevex.WpfInterop.Icons.IconCatalog.ExportPngFor(s.Icon, s.colorR, s.colorG, s.colorB);
                // A state id listed under several grouped states takes the colour and icon of the
                // last one enumerated. A null list contributes nothing.
                foreach (int sid in s.included_states ?? new List<int>())
                    look[sid] = (rgb, pngPath);
            }
            _liveStateLook = look;
        }

        // ── DRILL INTO A SET: resolve that set's members once, build, show. ───────

        /// <summary>Shared book-structure keys: the discipline nodes hang rel 37 off their source order
        /// (rel.rtB = order id), so source-order-id IS the activity's top-parent key. Falls back to the
        /// title suffix for templated projects (no source orders). Batched in-query joins.</summary>
        private async Task ResolveSharedObjectKeysAsync(IReadOnlyList<SelectorRef_VM> typeNodes)
        {
            // Distinct keeps the batched query from asking twice for an activity shared by several
            // nodes.
            var memberIds = typeNodes.SelectMany(n => n.MemberIds).Distinct().ToList();
            if (memberIds.Count == 0) return;
            // Rel type 37 is the book-structure rel described above; its rtB (the source order id)
            // replaces the title-derived key.
            var rels = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.ActivityInstance_WorldObj, memberIds);
            if (rels == null) return;
            foreach (var r in rels)
                if (r.rtB > 0 && _population.TryGetValue(r.idP, out var act)) act.Key = "xo:" + r.rtB; // book structure id (shared across drill resolves)
        }

        public async Task DrillIntoSetAsync(string setKey, IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
        {
            // The _resolving flag makes overlapping drill requests no-ops rather than queueing
            // them; it is cleared in the finally.
            if (string.IsNullOrEmpty(setKey) || _resolving) return;

            // The set key can match nodes in several active maps; all of them are resolved, and
            // the first supplies the heading.
            var selected = Maps.Where(m => m.IsActive).ToList().SelectMany(m => m.Nodes).Where(n => KeyOf(n) == setKey).ToList();
            if (selected.Count == 0) { Status = "That set isn't in any active map any more."; return; }
            DrilledSetTitle = selected[0].Title;

            _resolving = true;
            try
            {
                // Resolve members ONLY for the nodes that need it, and ONLY present in this slice (sample
                // maps ship with elements and never hit this path). Idempotent.
                var toResolve = selected.Where(n => !n.IsGate && n.MemberIds.Count == 0 && (n.SourceObjId > 0 || n.SavedScopeIds.Any(s => s > 0))).ToList();
                if (toResolve.Count > 0)
                {
                    progress?.Report(new NetworkMapBuildProgress("Reading live activity states…", ""));
                    // The colour lookup is rebuilt before any member is read, so every resolved
                    // node sees the current state colours.
                    BuildLiveStateLookup();
                    int done = 0;
                    foreach (var n in toResolve)
                    {
                        ct.ThrowIfCancellationRequested();
                        progress?.Report(new NetworkMapBuildProgress("Reading activities for “" + n.Title + "”…",
                            $"{done}/{toResolve.Count} group{(toResolve.Count == 1 ? "" : "s")}"));
                        await ResolveNodeMembersAsync(n, ct);
                        done++;
                    }
                    progress?.Report(new NetworkMapBuildProgress("Linking shared objects…", ""));
                    // Only nodes with a source object take part in shared keys; scope-only nodes
                    // keep their title-derived keys.
                    await ResolveSharedObjectKeysAsync(toResolve.Where(n => n.SourceObjId > 0).ToList());
                }
                // A cancel that arrives after the last read still aborts before the drill state
                // changes, so the view never ends up half-switched.
                ct.ThrowIfCancellationRequested();

                // The key is set before raising change notifications, so IsDrilled and
                // CanvasHeading read the new value.
                _drilledSetKey = setKey;
                RaisePropertyChanged(nameof(IsDrilled));
                RaisePropertyChanged(nameof(CanvasHeading));
                IsAuthorMode = false;              // drill-in is a view, not the authoring composer
                Recompute();
            }
            catch (OperationCanceledException) { Status = "Drill cancelled."; }
            catch (Exception ex)
            {
                Display.Notify("Dependency Map", "Could not drill into set: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                Status = "Drill failed — see notification.";
            }
            finally { _resolving = false; }
        }

        public void BackToSets()
        {
            // Returning to the sets view when not drilled is a no-op and skips a needless
            // recompute.
            if (_drilledSetKey == null) return;
            _drilledSetKey = null;
            DrilledSetTitle = "";
            RaisePropertyChanged(nameof(IsDrilled));
            RaisePropertyChanged(nameof(CanvasHeading));
            Recompute();
        }

        /// <summary>Title-derived fallback key (last ':' suffix or last whitespace token).</summary>
        private static string ObjectKeyFromTitle(string d)
        {
            if (string.IsNullOrWhiteSpace(d)) return "";
            var t = d.Trim();
            int colon = t.LastIndexOf(':');
            // A trailing colon is ignored, e.g. "Pump A: P-101" gives "P-101" but "Pump:" falls
            // through to the whitespace split and gives "Pump:".
            if (colon >= 0 && colon < t.Length - 1) return t.Substring(colon + 1).Trim();
            var pieces = t.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return pieces.Length > 0 ? pieces[pieces.Length - 1] : t;
        }

        // ─── AUTHOR-MODE COMMIT (create/update a map) ─────────────────────────────

        // Save As-new: the host (view/app) sets this to prompt for a map name; null → save proceeds with the
        // map's current Name.
        public Func<MapItem_VM, string> SaveNamePrompt { get; set; }

        /// <summary>Persist the ACTIVE map. Existing (loaded/refreshed) → UPDATE in place (container, nodes,
        /// edges — no duplicates); new (template/unsaved) → create. After create or update, re-open
        /// the map fresh from the DB and compare against what we sent — the round-trip proof. Reports honestly
        /// including any child write that came back without an id.</summary>
        public async Task SaveActiveMapAsync(IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
        {
            var map = ActiveEditMap;
            // Saves and loads share _persisting, so a save started while either is running is
            // dropped.
            if (map == null || _persisting) return;
            if (map.IsSample) { Status = "Sample maps aren't saved — start a new map or generate one first."; return; }
            Obj owner = App.Proj_or_TeamAE();
            if (owner == null) { Status = "No project in context — can't save."; return; }

            // Existing map → UPDATE in place (container, nodes, edges). No Save-As-new for it.
            if (map.PersistId > 0) { await UpdateActiveMapAsync(map, owner.id, progress, ct); return; }

            // New (template/unsaved) → prompt for the name, then create.
            if (SaveNamePrompt != null)
            {
                string name = SaveNamePrompt(map);
                // An empty or whitespace reply from the prompt is treated as cancel, and the map
                // keeps its old name.
                if (string.IsNullOrWhiteSpace(name)) { Status = "Save cancelled."; return; }
                map.Name = name.Trim();
                RaisePropertyChanged(nameof(CanvasHeading));
            }

            _persisting = true;
            Status = "Saving '" + map.Name + "'…";
            try
            {
                int savedNodes = map.Nodes.Count;
                // Only edges with both ends count toward the read-back comparison, since dangling
                // edges are not expected back.
                int savedEdges = map.Linkers.Count(l => l.Source != null && l.Target != null);

                NetworkMapStore.SaveMapResult save;
                // Scope-free maps go through the batched save with progress and cancellation;
                // other maps use the plain save, which takes neither.
                if (NetworkMapStore.IsScopeFree(map))
                {
                    save = await NetworkMapStore.SaveMapBatchedAsync(map, owner.id, progress, ct);
                }
                else
                {
                    save = await NetworkMapStore.SaveMapAsync(map, owner.id);
                }

                // A map id of zero or less means nothing usable was created, so there is no
                // read-back and the baseline is not re-stamped.
                if (save.MapId <= 0)
                {
                    Status = "Save returned no NetworkMap id — the obj create faulted. Most likely the DEPLOYED " +
                             "API registry lacks the networkmap schema (ObjType 650). Re-publish the API.";
                    return;
                }
                // The map IS persisted — re-stamp the identity baseline now so CurrentName's " *" follows the
                // map's REAL dirtiness from here on.
                map.MarkSaved();

                if (save.ProjRelId <= 0)
                {
                    Status = $"Saved NetworkMap #{save.MapId} but the Project→Map link (rel-118) failed to write " +
                             $"(no row id) — it won't appear under this project on Load. {save.WriteFailures} write(s) " +
                             $"returned no id; check the Rel/Create diagnostics.";
                    return;
                }

                // The map is reloaded from the server and its node and edge counts are compared
                // with what was sent, as proof of the round trip.
                MapItem_VM loaded = await NetworkMapStore.LoadOneMapAsync(owner.id, save.MapId);
                string anyFail = save.WriteFailures > 0 ? $" ⚠ {save.WriteFailures} child write(s) returned no id." : "";
                if (loaded == null)
                {
                    Status = $"Saved NetworkMap #{save.MapId} (proj-link rel #{save.ProjRelId}), but read-back returned " +
                             $"nothing — likely a deploy-gap (the schema isn't in the deployed registry).{anyFail}";
                    return;
                }
                if (loaded.Nodes.Count == savedNodes && loaded.Linkers.Count == savedEdges)
                    Status = $"Saved & verified NetworkMap #{save.MapId}: round-tripped {loaded.Nodes.Count} nodes · {loaded.Linkers.Count} edges.{anyFail}";
                else
                    Status = $"Saved NetworkMap #{save.MapId} but read-back differs (nodes {loaded.Nodes.Count}/{savedNodes}, edges " +
                             $"{loaded.Linkers.Count}/{savedEdges}) — possible deploy-gap: a rel type missing from the deployed registry is dropped on read.{anyFail}";
            }
            catch (Exception ex)
            {
                Display.Notify("Dependency Map", "Could not save map: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                Status = "Save failed — see notification.";
            }
            finally { _persisting = false; }
        }

        /// <summary>UPDATE an existing saved map in place: update the container + its input nodes/edges (matched
        /// by node/edge persist id, additions created with the map parent pre-stamped, removals deleted), then
        /// re-open and compare. Loaded/refreshed maps are hydrated first so the diff runs against the current
        /// DB state.</summary>
        private async Task UpdateActiveMapAsync(MapItem_VM map, int ownerId, IProgress<NetworkMapBuildProgress> progress = null, CancellationToken ct = default)
        {
            // Hydration runs before _persisting is set, so it is not guarded by the flag.
            await EnsureHydratedAsync(map, progress, ct);   // compare persisted input ids against the DB (no-op for new/hydrated maps)
            _persisting = true;
            Status = "Updating '" + map.Name + "'…";
            try
            {
                int wantNodes = map.Nodes.Count;
                int wantEdges = map.Linkers.Count(l => l.Source != null && l.Target != null);

                NetworkMapStore.UpdateMapResult upd = await NetworkMapStore.UpdateMapAsync(map, ownerId, progress, ct);
                // A map id of zero or less from the store means there was nothing to update, so
                // the baseline is left unstamped.
                if (upd.MapId <= 0)
                {
                    Status = "Update skipped — this map isn't persisted yet (save it first).";
                    return;
                }
                map.MarkSaved();   // keep CurrentName's " *" truthful (this path stamps the baseline too)

                string delta = $"+{upd.NodesAdded}/↻{upd.NodesUpdated}/−{upd.NodesRemoved} nodes · {upd.EdgesUpserted} edge(s) set/−{upd.EdgesRemoved}";
                string anyFail = upd.WriteFailures > 0 ? $" ⚠ {upd.WriteFailures} write(s) returned no id." : "";

                // Read-back uses the map's own PersistId, because the update result id is only
                // checked for being positive.
                MapItem_VM loaded = await NetworkMapStore.LoadOneMapAsync(ownerId, map.PersistId);
                if (loaded == null)
                {
                    Status = $"Updated NetworkMap #{map.PersistId} ({delta}) but read-back returned nothing — possible deploy-gap.{anyFail}";
                    return;
                }
                if (loaded.Nodes.Count == wantNodes && loaded.Linkers.Count == wantEdges)
                    Status = $"Updated & verified NetworkMap #{map.PersistId}: {loaded.Nodes.Count} nodes · {loaded.Linkers.Count} edges ({delta}).{anyFail}";
                else
                    Status = $"Updated NetworkMap #{map.PersistId} but read-back differs (nodes {loaded.Nodes.Count}/{wantNodes}, edges " +
                             $"{loaded.Linkers.Count}/{wantEdges}) — {delta}.{anyFail}";
            }
            catch (Exception ex)
            {
                Display.Notify("Dependency Map", "Could not update map: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                Status = "Update failed — see notification.";
            }
            finally { _persisting = false; }
        }

        /// <summary>Load the TOP-LEVEL of the saved-map tree under the active project; folder nodes load their
        /// children when they expand.</summary>
        public async Task LoadSavedMapsAsync()
        {
            if (_persisting) return;
            Obj owner = App.Proj_or_TeamAE();
            if (owner == null) { Status = "No project in context — can't load."; return; }

            _persisting = true;
            Status = "Loading saved maps…";
            try
            {
                // On-demand nested load: build the root, pre-compute subtree counts, and load TOP-LEVEL only —
                // children load when a folder node expands. Scales to thousands of maps without choking.
                MapTreeCore.ResetSavedTree();
                await MapTreeCore.PrecomputeFolderCountsAsync(owner.id);
                var savedRoot = MapTreeCore.SetSavedRoot(owner.id);
                await savedRoot.LoadChildren(MapTreeCore, Application.Current.Dispatcher);
                savedRoot.IsExpanded = true;
                var root = savedRoot.Children.OfType<MapTreeNode_VM>().ToList();
                int groups = root.Count(n => n.IsPersistedFolder), maps = root.Count(n => n.IsLeaf);

                // No working map is selected by default — the user opens/creates one explicitly.
                ActiveEditMap = null;

                Recompute();
                Status = (groups == 0 && maps == 0) ? "No saved maps for this project yet."
                    : groups > 0 ? $"Loaded saved maps — {groups} top-level folder{(groups == 1 ? "" : "s")} (expand a folder to load its maps)."
                    : $"Loaded {maps} saved map{(maps == 1 ? "" : "s")} (flat — right-click ‘Saved maps’ → ‘Reorganise into folders’ to restore the Work Classes hierarchy).";
            }
            catch (Exception ex)
            {
                Display.Notify("Dependency Map", "Could not load saved maps: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                Status = "Load failed — see notification.";
            }
            finally { _persisting = false; }
        }

        /// <summary>Rename a map (tree node or anywhere else holding the ref). Persists the obj Name when the
        /// map is saved; keeps the dirty state truthful (a rename on a saved+clean map marks it dirty).</summary>
        public async Task RenameMapAsync(MapItem_VM map, string newName)
        {
            if (map == null || string.IsNullOrWhiteSpace(newName)) return;
            // Captured before the rename. Only a map that was clean is re-stamped after a
            // successful server write; an already-dirty map stays dirty.
            bool wasClean = map.IsSaved && !map.IsDirty;
            map.Name = newName.Trim();
            if (map.PersistId > 0)
            {
                // Only the name argument carries a value; the first text argument is passed as an
                // empty string.
                try { await Tools.AE.UpdateObjDAsync(map.PersistId, "", map.Name); if (wasClean) map.MarkSaved(); }
                catch (Exception ex) { Display.Notify("Dependency Map", "Renamed locally but the server write failed: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
            }
            Status = "Renamed to '" + map.Name + "'.";
        }

        /// <summary>Rename a persisted folder node (not a map leaf). Persists the obj Name via UpdateObjDAsync.</summary>
        public async Task RenameFolderAsync(MapTreeNode_VM folderNode, string newName)
        {
            if (folderNode == null || !folderNode.IsPersistedFolder || string.IsNullOrWhiteSpace(newName)) return;
            folderNode.Name = newName.Trim();
            try { await Tools.AE.UpdateObjDAsync(folderNode.FolderId, "", folderNode.Name); Status = "Folder renamed to '" + folderNode.Name + "'."; }
            catch (Exception ex) { Display.Notify("Dependency Map", "Renamed locally but the server write failed: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
        }

        /// <summary>DEL row of the right-click menu: delete the persisted obj (root map rel → child map obj →
        /// delete; nested maps are children of the root and go with it) and drop it from the unified Maps
        /// list + tree.</summary>
        public async Task DeleteMapAsync(MapItem_VM map)
        {
            if (map == null) return;
            string name = map.Name;
            // Unsaved maps skip the server call and are only dropped locally. A server failure
            // returns before anything local is touched.
            if (map.PersistId > 0)
            {
                try { await NetworkMapStore.DeleteMapAsync(map); }
                catch (Exception ex)
                {
                    Display.Notify("Dependency Map", "Could not delete '" + name + "' on the server: " + ex.Message,
                        Telbevex.WpfInterop.Display2.Category.Error);
                    Status = "Delete failed — see notification.";
                    return;
                }
            }
            RemoveMapFromTree(map);
            // Unsubscribing before removal stops a removed map's active toggle from reaching this
            // view model.
            map.ActiveChanged -= OnMapActiveChanged;
            Maps.Remove(map);
            if (ActiveEditMap == map) ActiveEditMap = null;
            Recompute();
            Status = "Deleted map '" + name + "'.";
        }

        /// <summary>Remove every tree node backed by <paramref name="map"/> (a map can appear once per container).</summary>
        private void RemoveMapFromTree(MapItem_VM map)
        {
            void Remove(System.Collections.ObjectModel.ObservableCollection<GenericNode_VM> coll)
            {
                foreach (var n in coll.ToList())
                {
                    if (n is MapTreeNode_VM t && t.Map == map) coll.Remove(n);
                    else if (n is MapTreeNode_VM { IsGroup: true }) Remove(n.Children);
                }
            }
            Remove(MapTreeCore.SuperRoot.Children);
        }

        // ─── TREE ORGANISATION (folders / cut+paste / resequence — all rel 119) ───────
        //
        // Folder = shared "Folder" obj (shared with the project docs tree); resequence uses
        // the shared Resequence helper.

        private static int ContainerParentId(MapTreeNode_VM container, int ownerId)
        {
            if (container == null) return 0;
            if (container.IsSavedRoot) return ownerId;
            // Unsaved or non-folder containers map to 0, which callers treat as "cannot hold
            // children".
            return container.IsPersistedFolder ? container.FolderId : 0;
        }

        /// <summary>Create a new folder (shared-Folder obj) + folder rel under the given container,
        /// then add a node at the top of its Children.</summary>
        public async Task AddFolderAsync(MapTreeNode_VM container, string name)
        {
            Obj owner = App.Proj_or_TeamAE();
            if (owner == null) { Status = "No project in context."; return; }
            int parentId = ContainerParentId(container, owner.id);
            if (parentId <= 0) { Status = "Add folders to the Saved-maps root or an existing folder."; return; }
            try
            {
                int id = await NetworkMapStore.AddFolderAsync(parentId, name);
                if (id <= 0) { Status = "Could not create the folder — republish the API if the folder rel (119) is missing."; return; }
                // A blank name gets a default label for the tree node, while the server is sent
                // the name exactly as given. The trailing 0 sets the new folder's count.
                var node = MapTreeNode_VM.FolderNode(string.IsNullOrWhiteSpace(name) ? "New folder" : name.Trim(), id, 0);
                // Inserted at the top to match its position under the container.
                container.Children.Insert(0, node);
                container.IsExpanded = true;
                Status = "Folder '" + node.Name + "' added.";
            }
            catch (Exception ex) { Display.Notify("Dependency Map", "Could not add folder: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
        }

        /// <summary>Stage maps/folders for a cut-move (each cut replaces the previous one).</summary>
        public void CutItems(IReadOnlyList<MapTreeNode_VM> nodes)
        {
            // Only map leaves and persisted folders can be cut; other nodes are dropped silently.
            _cutBuffer.Clear();
            foreach (var n in nodes ?? Array.Empty<MapTreeNode_VM>())
                if (n != null && (n.IsLeaf || n.IsPersistedFolder)) _cutBuffer.Add(n);
            Status = _cutBuffer.Count > 0
                ? $"Cut {_cutBuffer.Count} item{(_cutBuffer.Count == 1 ? "" : "s")} — right-click a folder → Paste."
                : "Nothing to cut.";
        }

        /// <summary>Resequence a container's children via the shared Resequence helper, then reorder the
        /// tree nodes to match.</summary>
        public async Task ResequenceAsync(MapTreeNode_VM container)
        {
            Obj owner = App.Proj_or_TeamAE();
            if (owner == null) return;
            int parentId = ContainerParentId(container, owner.id);
            if (parentId <= 0) { Status = "Resequence the Saved-maps root or a folder."; return; }
            // Unsaved leaves become null and are filtered out, so they are left out of the
            // resequence call.
            var objs = container.Children.OfType<MapTreeNode_VM>().Select(ToResequenceObj).Where(o => o != null).ToList();
            if (objs.Count <= 1) { Status = "Not enough items to resequence."; return; }

            // Parent-as-Obj for the seq lookups: the root lives under the owner project (rel-118),
            // folders under their shared-Folder rel-119.
            Obj parentObj = container.IsSavedRoot
                ? (Obj)new Project { id = owner.id, D = container.Name }
                : new Folder { id = parentId, D = container.Name };

            try
            {
                // A false result, from cancel or a permission refusal, leaves the tree untouched.
                if (!await Desktop.AppWorkflows.Resequence.Go(parentObj, objs, RelTypes.NetworkMapViewFolders)) return;   // user permission gate + cancel parity
                // Read back the new order from rel-119 (the object lists don't expose rel seqs).
                var order = await NetworkMapStore.GetChildOrderAsync(parentId);
                ReorderChildren(container, order);
                Status = "Resequenced '" + container.Name + "'.";
            }
            catch (Exception ex) { Display.Notify("Dependency Map", "Could not resequence: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
        }

        /// <summary>Delete an EMPTY folder and drop its tree node. Non-empty folders are refused.</summary>
        public async Task DeleteFolderAsync(MapTreeNode_VM folderNode)
        {
            if (folderNode == null || !folderNode.IsPersistedFolder) return;
            // The emptiness check reads the server's child list, not the tree, so folders whose
            // children are still unloaded are judged correctly.
            if ((await NetworkMapStore.GetChildOrderAsync(folderNode.FolderId)).Count > 0)
            {
                Status = "Folder isn't empty — move or delete its contents first.";
                return;
            }
            try
            {
                await NetworkMapStore.DeleteFolderAsync(folderNode.FolderId);
                // The tree node is removed only after the server delete succeeds.
                FindParentCollection(folderNode)?.Remove(folderNode);
                Status = "Folder '" + folderNode.Name + "' deleted.";
            }
            catch (Exception ex) { Display.Notify("Dependency Map", "Could not delete folder: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
        }

        private static Obj ToResequenceObj(MapTreeNode_VM n)
        {
            if (n.IsPersistedFolder) return new Folder { id = n.FolderId, D = n.Name };
            if (n.IsLeaf && n.Map != null && n.Map.PersistId > 0) return new Telbevex.Base.Objects.NetworkMap { id = n.Map.PersistId, D = n.Map.Name };
            return null;   // unsaved map leaves (no rel-119 yet) aren't resequenced
        }

        /// <summary>Reorder a container's children to follow the rel-119 seq order (root children have no
        /// folder rel — they order by their rel-118 seq, which the rebuild preserves).</summary>
        private static void ReorderChildren(MapTreeNode_VM container, List<int> orderedObjIds)
        {
            var rank = new Dictionary<int, int>();
            // A duplicate id keeps its last position.
            for (int i = 0; i < orderedObjIds.Count; i++) rank[orderedObjIds[i]] = i;
            var sorted = container.Children.OfType<MapTreeNode_VM>()
                .OrderBy(n => rank.TryGetValue(TreeNodeObjId(n), out var r) ? r : int.MaxValue).Cast<GenericNode_VM>().ToList();
            // The collection is rebuilt rather than moved item by item, so bound views see a clear
            // followed by adds.
            container.Children.Clear();
            foreach (var n in sorted) container.Children.Add(n);
        }

        private static bool IsSameOrDescendant(MapTreeNode_VM ancestor, MapTreeNode_VM candidate)
        {
            if (ancestor == candidate) return true;
            foreach (var c in ancestor.Children.OfType<MapTreeNode_VM>())
                if (IsSameOrDescendant(c, candidate)) return true;
            return false;
        }

        /// <summary>The live Children collection that directly holds <paramref name="target"/>.</summary>
        private ObservableCollection<GenericNode_VM> FindParentCollection(MapTreeNode_VM target)
        {
            ObservableCollection<GenericNode_VM> Search(ObservableCollection<GenericNode_VM> coll)
            {
                // Contains compares by reference, so only the live node instance is found.
                if (coll.Contains(target)) return coll;
                foreach (var g in coll.OfType<MapTreeNode_VM>().Where(n => n.IsGroup))
                {
                    var found = Search(g.Children);
                    if (found != null) return found;
                }
                return null;
            }
            return Search(MapTreeCore.SuperRoot.Children);
        }
    }
}
