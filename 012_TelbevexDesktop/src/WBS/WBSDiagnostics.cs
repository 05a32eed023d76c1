/*
 * Keeps a rolling, timestamped trace of categorised messages and turns it into a plain-text report
 * about a WBS view model. Log appends to a linked list capped at MaxTraceEntries and drops the
 * oldest lines; Clear empties it, and the report reads it under the same lock. GetReport first
 * writes a snapshot of the project, the tree and the Gantt data, then the trace. A recursive
 * WalkTree fills a TreeStats for the snapshot. A null view model, tree root, Gantt data or layout
 * is written as a note instead of a section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.WBS;
using Telbevex.Desktop.WBS.Gantt;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.WBS
{
	public static class WBSDiagnostics
	{
		/// <summary>
		/// With 500, the 501st Log call removes the first line, so the report only ever shows the
		/// latest 500 messages.
		/// </summary>
		private const int MaxTraceEntries = 500;
		/// <summary>
		/// LinkedList is not thread-safe, so Log, Clear and the trace section of GetReport all take
		/// this lock.
		/// </summary>
		private static readonly object _lock = new object();
		private static readonly LinkedList<string> _trace = new LinkedList<string>();

		public static void Log(string category, string message)
		{
			// The line is formatted before the lock is taken, so the lock covers only the list
			// edit.
			string line = $"{DateTime.Now:HH:mm:ss.fff} [{category}] {message}";
			lock (_lock)
			{
				// Appending and then trimming keeps the count at or below the cap after every
				// call.
				_trace.AddLast(line);
				while (_trace.Count > MaxTraceEntries) _trace.RemoveFirst();
			}
		}

		public static void Clear()
		{
			lock (_lock) _trace.Clear();
		}

		public static string GetReport(WBS_VM vm)
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine($"=== WBS Diagnostics — {DateTime.Now:yyyy-MM-dd HH:mm:ss} ===");
			sb.AppendLine();

			sb.AppendLine("--- SNAPSHOT ---");
			if (vm == null) sb.AppendLine("WBS_VM is null.");
			else
			{
				sb.AppendLine($"Project/Team: {vm.proj_or_team?.D} (id={vm.proj_or_team?.id}, type={vm.proj_or_team?.A})");
				sb.AppendLine($"CurrentLevelCount: {vm.CurrentLevelCount}");
				sb.AppendLine($"WBSSettings loaded: {vm.wbsSettings != null}");
				sb.AppendLine();

				// Tree state
				var root = vm.Core?.TreeRoot_DataNode as ObjNode_VM;
				sb.AppendLine("Tree state:");
				if (root == null) sb.AppendLine("  (root is null)");
				else
				{
					// Counts start at the root, so TotalNodes includes the root itself.
					TreeStats stats = new TreeStats();
					WalkTree(root, 0, stats);
					sb.AppendLine($"  Total nodes (incl. root): {stats.TotalNodes}");
					sb.AppendLine($"  Folders: {stats.FolderCount}");
					sb.AppendLine($"  WorkPackages: {stats.WPCount}");
					sb.AppendLine($"  Activities: {stats.ActivityCount}");
					// Hydrated here means at least one SystemAtt has a non-null DataRec, as tested
					// in WalkTree.
					sb.AppendLine($"  WPs with hydrated SystemAtts: {stats.WPHydratedCount} / {stats.WPCount}");
					sb.AppendLine($"  WPs with StartDate_planned: {stats.WPWithPlannedStart}");
					sb.AppendLine($"  WPs with StartDate_actual:  {stats.WPWithActualStart}");
					sb.AppendLine($"  Expanded nodes: {stats.ExpandedCount}");
					sb.AppendLine($"  ChildrenLoaded=true:        {stats.ChildrenLoadedCount}");
					// Only the first 20 duplicate findings are printed; the rest are counted in
					// the list but not shown.
					if (stats.DuplicateChildIds.Count > 0)
					{
						sb.AppendLine($"  *** DUPLICATE child ids detected (parent → duplicated child id):");
						foreach (string d in stats.DuplicateChildIds.Take(20))
							sb.AppendLine($"    {d}");
					}
					if (stats.SampleWPs.Count > 0)
					{
						// WalkTree collects up to 8 samples, but only the first 5 are printed
						// here.
						sb.AppendLine($"  Sample WPs (first 5):");
						foreach (string s in stats.SampleWPs.Take(5))
							sb.AppendLine($"    {s}");
					}
				}
				sb.AppendLine();

				// GanttData
				sb.AppendLine("GanttData state:");
				var gd = vm.GanttData;
				if (gd == null) sb.AppendLine("  (GanttData is null — LoadFolderRollupsAsync hasn't run, or threw)");
				else
				{
					sb.AppendLine($"  TreeNodes (flat, visible): {gd.TreeNodes.Count}");
					// These counts come from the flat TreeNodes list, so they can differ from the
					// tree walk above.
					int treeWPs = gd.TreeNodes.Count(n => n.ObjType == ObjTypes.WorkPackage);
					int treeFolders = gd.TreeNodes.Count(n => n.ObjType == ObjTypes.Folder);
					sb.AppendLine($"    of which Folders: {treeFolders}, WorkPackages: {treeWPs}");
					sb.AppendLine($"  Folder rollups loaded: {gd.FolderRollupById.Count}");
					sb.AppendLine($"  TimeScale: ProjectStart={gd.TimeScale.ProjectStart:yyyy-MM-dd}, ProjectEnd={gd.TimeScale.ProjectEnd:yyyy-MM-dd}, PixelsPerDay={gd.TimeScale.PixelsPerDay:F2}");
					if (gd.Layout == null)
					{
						sb.AppendLine("  Layout: NULL (RebuildFromTree never produced a layout)");
					}
					else
					{
						int rows = gd.Layout.Rows.Count;
						int barred = gd.Layout.Rows.Count(r => r.Bar != null);
						int barredWp = gd.Layout.Rows.Count(r => r.ObjType == ObjTypes.WorkPackage && r.Bar != null);
						int barredFolder = gd.Layout.Rows.Count(r => r.ObjType == ObjTypes.Folder && r.Bar != null);
						int rowWps = gd.Layout.Rows.Count(r => r.ObjType == ObjTypes.WorkPackage);
						int rowFolders = gd.Layout.Rows.Count(r => r.ObjType == ObjTypes.Folder);
						// HasActual is a nullable comparison, so rows without a bar count as
						// false.
						int withActual = gd.Layout.Rows.Count(r => r.Bar?.HasActual == true);
						sb.AppendLine($"  Layout.Rows: {rows} (Folders {rowFolders}, WPs {rowWps})");
						sb.AppendLine($"  Bars: {barred} total ({barredFolder} folder, {barredWp} WP) — {withActual} with actual overlay");
						if (gd.Layout.Rows.Count > 0)
						{
							sb.AppendLine($"  First 8 rows:");
							foreach (var r in gd.Layout.Rows.Take(8))
							{
								// The actual overlay coordinates are appended only when the bar
								// reports HasActual.
								string bar = r.Bar == null
									? "(no bar)"
									: $"X={r.Bar.X:F0} W={r.Bar.Width:F0} ES={r.Bar.EarliestStart:yyyy-MM-dd} EF={r.Bar.EarliestFinish:yyyy-MM-dd}"
									  + (r.Bar.HasActual ? $" ActualX={r.Bar.ActualX:F0} ActualW={r.Bar.ActualWidth:F0}" : "");
								// The -13 alignment left-pads the type name to a fixed width so
								// the rows line up in columns.
								sb.AppendLine($"    [{r.RowIndex}] {r.ObjType,-13} L{r.Level} '{r.Name}' nodeId={r.NodeId} → {bar}");
							}
						}
					}
				}
			}

			sb.AppendLine();
			sb.AppendLine("--- TRACE (most recent first) ---");
			lock (_lock)
			{
				// Reverse lists the jalnovik entry first, matching the section heading.
				foreach (string line in _trace.Reverse())
					sb.AppendLine(line);
			}

			return sb.ToString();
		}

		private class TreeStats
		{
			public int TotalNodes;
			public int FolderCount;
			public int WPCount;
			public int ActivityCount;
			public int WPHydratedCount;
			public int WPWithPlannedStart;
			public int WPWithActualStart;
			public int ExpandedCount;
			public int ChildrenLoadedCount;
			public List<string> DuplicateChildIds = new List<string>();
			public List<string> SampleWPs = new List<string>();
		}

		private static void WalkTree(ObjNode_VM node, int depth, TreeStats stats)
		{
			// Every visited node is counted, but the type counters below run only when Obj is
			// non-null.
			stats.TotalNodes++;
			if (node.IsExpanded) stats.ExpandedCount++;
			if (node.ChildrenLoaded) stats.ChildrenLoadedCount++;

			var obj = node.Obj;
			if (obj != null)
			{
				switch (obj.A)
				{
					case ObjTypes.Folder:
						stats.FolderCount++;
						break;
					case ObjTypes.WorkPackage:
						stats.WPCount++;
						if (obj is WorkPackage wp)
						{
							if (wp.SystemAtts.Any(a => a.DataRec != null)) stats.WPHydratedCount++;
							if (wp.StartDate_planned.HasValue) stats.WPWithPlannedStart++;
							if (wp.StartDate_actual.HasValue) stats.WPWithActualStart++;
							// Samples are the first 8 work packages met in depth-first,
							// parent-before-children order.
							if (stats.SampleWPs.Count < 8)
								stats.SampleWPs.Add($"id={wp.id} '{wp.D}' planned={wp.StartDate_planned:yyyy-MM-dd}/{wp.FinishDate_planned:yyyy-MM-dd} actual={wp.StartDate_actual:yyyy-MM-dd}/{wp.FinishDate_actual:yyyy-MM-dd}");
						}
						break;
					case ObjTypes.ActivityInstance:
						stats.ActivityCount++;
						break;
				}
			}

			// Check for duplicate child ids within this parent's Children
			if (node.ChildrenLoaded && node.Children != null)
			{
				// Counts ids among this parent's direct children only. Children with id 0 or a
				// null Obj are skipped, so they are never flagged. Example: child ids 5, 5, 7 give
				// {5: 2, 7: 1}, which records one finding "appears 2×".
				var byId = new Dictionary<int, int>();
				foreach (var child in node.Children.OfType<ObjNode_VM>())
				{
					int id = child.Obj?.id ?? 0;
					if (id == 0) continue;
					if (byId.TryGetValue(id, out int c)) byId[id] = c + 1;
					else byId[id] = 1;
				}
				foreach (var (id, c) in byId)
				{
					if (c > 1)
					{
						// The reported name is taken from the first child carrying the duplicated
						// id.
						string childName = node.Children.OfType<ObjNode_VM>().FirstOrDefault(ch => ch.Obj?.id == id)?.Obj?.D;
						stats.DuplicateChildIds.Add($"parent='{node.Obj?.D}' (id={node.Obj?.id}) → child id={id} ('{childName}') appears {c}×");
					}
				}

				// The walk recurses only below nodes whose ChildrenLoaded is true, so subtrees
				// that were never loaded add nothing to any count.
				foreach (var child in node.Children.OfType<ObjNode_VM>())
					WalkTree(child, depth + 1, stats);
			}
		}
	}
}
