using System.Globalization;

namespace Telbevex.Base.Business.Xer;

/// <summary>
/// A typed schedule projection over an <see cref="XerDocument"/>: the header project, the WBS tree
/// with its activities, and the activity-to-activity relationships.
/// </summary>
/// <remarks>
/// Never throws on bad data. Unusable or missing source data is skipped and recorded in
/// <see cref="Findings"/> with a stable check code, after the document's own findings.
/// Durations are expressed in days, derived from hours using the activity's calendar.
/// </remarks>
public sealed class XerSchedule
{
	/// <summary>The header project, or an empty project when no PROJECT row was present.</summary>
	public XerProject Project {get;}

	/// <summary>The roots of the WBS forest, in the file's WBS row order; cycle-breaking roots follow.</summary>
	public IReadOnlyList<XerWbsNode> WbsRoots {get;}

	/// <summary>Every WBS node by <c>wbs_id</c>.</summary>
	public IReadOnlyDictionary<int, XerWbsNode> WbsById {get;}

	/// <summary>Every activity with a parseable <c>task_id</c>, in TASK row order.</summary>
	public IReadOnlyList<XerActivity> Activities {get;}

	/// <summary>The projected relationships. Their duplicates and reverse-pairs are preserved.</summary>
	public IReadOnlyList<XerRelationship> Relationships {get;}

	/// <summary>The findings raised while projecting, in the order encountered.</summary>
	public IReadOnlyList<XerFinding> Findings {get;}

	private XerSchedule(
		XerProject project,
		IReadOnlyList<XerWbsNode> wbsRoots,
		IReadOnlyDictionary<int, XerWbsNode> wbsById,
		IReadOnlyList<XerActivity> activities,
		IReadOnlyList<XerRelationship> relationships,
		IReadOnlyList<XerFinding> findings)
	{
		this.Project = project;
		this.WbsRoots = wbsRoots;
		this.WbsById = wbsById;
		this.Activities = activities;
		this.Relationships = relationships;
		this.Findings = findings;
	}

	/// <summary>
	/// Projects <paramref name="doc"/> into a typed schedule. Never throws; every recoverable or
	/// optional-loss condition is recorded in <see cref="Findings"/>.
	/// </summary>
	/// <param name="doc">The parsed XER document to project.</param>
	/// <returns>The typed schedule, including any findings raised.</returns>
	public static XerSchedule From (XerDocument doc)
	{
		List<XerFinding> findings = [.. doc.Findings];
		XerTable projectTable = doc.FindTable ("PROJECT");
		XerTable wbsTable = doc.FindTable ("PROJWBS");
		XerTable taskTable = doc.FindTable ("TASK");
		XerTable predTable = doc.FindTable ("TASKPRED");
		XerTable calTable = doc.FindTable ("CALENDAR");

		ValidateTable (projectTable, "PROJECT", XerFindingSeverity.Warning, new[] {
			"proj_id",
			"proj_short_name",
			"plan_start_date",
			"plan_end_date",
			"last_recalc_date"
		}, findings);
		ValidateTable (wbsTable, "PROJWBS", XerFindingSeverity.Warning, new[] {
			"wbs_id",
			"parent_wbs_id",
			"wbs_name",
			"wbs_short_name",
			"proj_node_flag"
		}, findings);
		ValidateTable (taskTable, "TASK", XerFindingSeverity.Warning, new[] {
			"task_id",
			"wbs_id",
			"task_code",
			"task_name",
			"task_type",
			"status_code",
			"target_start_date",
			"target_end_date",
			"act_start_date",
			"act_end_date",
			"target_drtn_hr_cnt",
			"remain_drtn_hr_cnt",
			"phys_complete_pct",
			"clndr_id"
		}, findings);
		ValidateTable (predTable, "TASKPRED", XerFindingSeverity.Info, new[] {
			"task_id",
			"pred_task_id",
			"pred_type",
			"lag_hr_cnt"
		}, findings);
		ValidateTable (calTable, "CALENDAR", XerFindingSeverity.Info, new[] {"clndr_id", "day_hr_cnt"}, findings);

		// ---- Project header ----
		XerProject? project;

		if (projectTable != null && projectTable.Rows.Count > 0) {
			int pidRow = 0;

			// With only one row, that row is the header and no finding is raised.
			if (projectTable.Rows.Count > 1) {
				// The PROJECT table of a multi-project (EPS) file lists every project. The first
				// export_flag=Y row, else the first row, is selected as header project.
				for (int i = 0; i < projectTable.Rows.Count; ++i)
					if (projectTable.GetString (i, "export_flag") == "Y") {
						pidRow = i;
						break;
					}

				findings.Add (new XerFinding (
					XerFindingSeverity.Info,
					"MultipleProjects",
					$"PROJECT has {projectTable.Rows.Count} rows; row {pidRow} ('{projectTable.GetString (pidRow, "proj_short_name")}', the first export_flag=Y row, else the first row) is the header project. All projects' activities are projected — partition by ProjId.",
					$"PROJECT: {projectTable.Rows.Count} rows"));
			}

			project = new XerProject (
				projectTable.GetInt (pidRow, "proj_id"),
				projectTable.GetString (pidRow, "proj_short_name"),
				ReadDate (projectTable, pidRow, "plan_start_date", findings, "PROJECT.plan_start_date"),
				ReadDate (projectTable, pidRow, "plan_end_date", findings, "PROJECT.plan_end_date"),
				ReadDate (projectTable, pidRow, "last_recalc_date", findings, "PROJECT.last_recalc_date"));
			string? percentType = projectTable.GetString (pidRow, "complete_pct_type");

			// A missing complete_pct_type raises no finding; only a value other than CP_Phys is
			// reported.
			if (percentType != null && percentType != "CP_Phys")
				findings.Add (new XerFinding (
					XerFindingSeverity.Info,
					"PercentTypeNotPhysical",
					"Project computes percent complete as '" + percentType + "'; PercentComplete carries phys_complete_pct, which may not reflect progress.",
					percentType));
		} else {
			// All header fields are null, so callers can always read Project without a null check.
			project = new XerProject (null, null, null, null, null);
		}

		// ---- Calendars ----
		Dictionary<int, double?> calendars = [];

		if (calTable != null) {
			for (int i = 0; i < calTable.Rows.Count; ++i) {
				int? calendarId = calTable.GetInt (i, "clndr_id");

				// The first row for a calendar id wins; a null day_hr_cnt is kept so the lookup
				// fails the positive check later.
				if (calendarId != null)
					calendars.TryAdd (calendarId.Value, calTable.GetDouble (i, "day_hr_cnt"));
			}
		}

		HashSet<string> unresolvedCalendarSeen = new (StringComparer.Ordinal);
		List<string> unresolvedCalendarOrder = [];

		// ---- WBS ----
		List<XerWbsNode> wbsInFileOrder = [];
		Dictionary<int, XerWbsNode> wbsById = [];

		if (wbsTable != null) {
			for (int i = 0; i < wbsTable.Rows.Count; ++i) {
				int? wbsId = wbsTable.GetInt (i, "wbs_id");

				if (wbsId == null)
					continue;

				XerWbsNode node = new XerWbsNode {
					WbsId = wbsId.Value,
					ParentWbsId = wbsTable.GetInt (i, "parent_wbs_id"),
					ProjId = wbsTable.GetInt (i, "proj_id"),
					Name = wbsTable.GetString (i, "wbs_name"),
					ShortName = wbsTable.GetString (i, "wbs_short_name"),
					IsProjectNode = wbsTable.GetString (i, "proj_node_flag") == "Y"
				};

				// The first row wins for a duplicated wbs_id; later rows with the same id are
				// dropped from both the lookup and the file-order list.
				if (wbsById.TryAdd (wbsId.Value, node))
					wbsInFileOrder.Add (node);
			}
		}

		List<XerWbsNode> wbsRoots = [];
		List<XerFinding> wbsFindings = [];

		foreach (XerWbsNode node in wbsInFileOrder) {
			// A node naming itself as parent is not attached to itself; it falls through to the
			// root list below, and the cycle pass never sees it because ParentOf also rejects
			// self-parents.
			if (node.ParentWbsId is int parentId && parentId != node.WbsId && wbsById.TryGetValue (parentId, out XerWbsNode? parent)) {
				parent.AddChild (node);
				continue;
			}

			wbsRoots.Add (node);

			// A project node with an unresolved parent is the expected top of its tree, so only
			// other nodes are reported as orphans.
			if (node.ParentWbsId is int parentIdLost && !node.IsProjectNode)
				wbsFindings.Add (new XerFinding (
					XerFindingSeverity.Info,
					"OrphanWbsNode",
					$"parent_wbs_id {parentIdLost} unresolved; node treated as a root.",
					$"wbs_id {node.WbsId}"));
		}

		// A parent_wbs_id that closes an ancestor cycle would otherwise make the nodes of that
		// cycle unreachable from every root. The node where the parent walk meets itself is
		// detached from its parent and promoted to a root, reported like any orphan.
		Dictionary<int, byte> walkState = new (wbsInFileOrder.Count);
		List<XerWbsNode> walkStack = [];

		foreach (XerWbsNode start in wbsInFileOrder) {
			if (walkState.ContainsKey (start.WbsId))
				continue;

			walkStack.Clear ();
			XerWbsNode? walk = start;

			// State 1 marks nodes on the current walk, 2 marks nodes already resolved by an
			// earlier walk. Stopping at any marked node keeps the whole pass linear, since each
			// node is walked up from at most once.
			while (walk != null && !walkState.ContainsKey (walk.WbsId)) {
				walkState[walk.WbsId] = 1;
				walkStack.Add (walk);
				walk = ParentOf (walk, wbsById);
			}

			if (walk != null && walkState[walk.WbsId] == 1) {
				// The walk stopped on a node still marked 1, so that node was reached twice in
				// this walk and its parent link closes the cycle; cutting that one link leaves the
				// rest of the cycle hanging below it, reachable from the new root.
				ParentOf (walk, wbsById)!.RemoveChild (walk);
				wbsRoots.Add (walk);
				wbsFindings.Add (new XerFinding (
					XerFindingSeverity.Info,
					"OrphanWbsNode",
					$"parent_wbs_id {walk.ParentWbsId} closes a parent cycle; node treated as a root.",
					$"wbs_id {walk.WbsId}"));
			}

			// Marking the walk's nodes as done only after the check lets a later walk that runs
			// into them stop at once, without taking them for a new cycle.
			foreach (XerWbsNode visited in walkStack)
				walkState[visited.WbsId] = 2;
		}

		// ---- Activities ----
		List<XerActivity> activities = [];
		Dictionary<int, XerActivity> activityById = [];
		Dictionary<int, double> dayHoursByTask = [];
		Dictionary<string, int> codeCounts = new (StringComparer.Ordinal);
		List<string> duplicateCodes = [];

		if (taskTable != null) {
			for (int i = 0; i < taskTable.Rows.Count; ++i) {
				int taskId;

				if (taskTable.GetInt (i, "task_id") is int id)
					taskId = id;
				else {
					// This reuses the UnknownTaskType code for a row with no usable task_id; such
					// rows are skipped entirely.
					findings.Add (new XerFinding (XerFindingSeverity.Warning, "UnknownTaskType", "TASK row without a parseable task_id ignored", $"TASK row {i}"));
					continue;
				}

				string? taskCode = taskTable.GetString (i, "task_code");
				string context = taskCode ?? taskId.ToString (CultureInfo.InvariantCulture);
				int? wbsId = taskTable.GetInt (i, "wbs_id");

				// A missing wbs_id is allowed without a finding; only an id with no matching node
				// is reported.
				if (wbsId is int wbs && !wbsById.ContainsKey (wbs))
					findings.Add (new XerFinding (XerFindingSeverity.Warning, "DanglingWbs", $"Activity references wbs_id {wbs} which has no PROJWBS row; activity kept.", $"{context} (task_id {taskId})"));

				DateTime? targetStart = ReadDate (taskTable, i, "target_start_date", findings, $"TASK.target_start_date (task_id {taskId})");
				DateTime? targetEnd = ReadDate (taskTable, i, "target_end_date", findings, $"TASK.target_end_date (task_id {taskId})");
				DateTime? actualStart = ReadDate (taskTable, i, "act_start_date", findings, $"TASK.act_start_date (task_id {taskId})");
				DateTime? actualEnd = ReadDate (taskTable, i, "act_end_date", findings, $"TASK.act_end_date (task_id {taskId})");

				XerActivityType type = taskTable.GetString (i, "task_type") switch {
					"TT_Task"    => XerActivityType.Task,
					"TT_Mile"    => XerActivityType.StartMilestone,
					"TT_FinMile" => XerActivityType.FinishMilestone,
					"TT_LOE"     => XerActivityType.LevelOfEffort,
					"TT_Rsrc"    => XerActivityType.ResourceDependent,
					"TT_WBS"     => XerActivityType.WbsSummary,
					_            => XerActivityType.Unknown
				};

				// A null task_type also maps to Unknown but raises no finding, since only a
				// present, unrecognised value is reported.
				if (taskTable.GetString (i, "task_type") is string type0 && type == XerActivityType.Unknown)
					findings.Add (new XerFinding (XerFindingSeverity.Info, "UnknownTaskType", $"Unrecognised task_type '{type0}'; activity kept with Type=Unknown.", $"{context} (task_id {taskId})"));

				XerActivityStatus status = taskTable.GetString (i, "status_code") switch {
					"TK_NotStart" => XerActivityStatus.NotStarted,
					"TK_Active"   => XerActivityStatus.InProgress,
					"TK_Complete" => XerActivityStatus.Completed,
					_             => XerActivityStatus.Unknown
				};

				if (taskTable.GetString (i, "status_code") is string status0 && status == XerActivityStatus.Unknown)
					findings.Add (new XerFinding (XerFindingSeverity.Info, "UnknownStatus", $"Unrecognised status_code '{status0}'; Status=Unknown.", $"{context} (task_id {taskId})"));

				if (type == XerActivityType.LevelOfEffort)
					findings.Add (new XerFinding (XerFindingSeverity.Info, "LoeExcluded", "Level-of-effort activity excluded from cycle logic and compare.", context));

				int? calendarId = taskTable.GetInt (i, "clndr_id");
				string? calendarIdRaw = taskTable.GetString (i, "clndr_id");
				// A calendar with a missing or non-positive day_hr_cnt falls back to 8 hours per
				// day. With a 10-hour calendar, 45 target hours become 4.5 days.
				double dayHours = ResolveDayHours (calendarId, calendarIdRaw, calendars, unresolvedCalendarSeen, unresolvedCalendarOrder);

				// Rounded to four places, so 40 hours on a 24-hour calendar becomes 1.6667 days.
				static double? ToDays (double? hours, double dayHours)
					=> hours is double h
					   ? Math.Round (h / dayHours, 4)
					   : null;

				XerActivity activity = new XerActivity (
					taskId,
					wbsId,
					taskCode,
					taskTable.GetString (i, "task_name"),
					type,
					status,
					targetStart,
					targetEnd,
					actualStart,
					actualEnd,
					ToDays (taskTable.GetDouble (i, "target_drtn_hr_cnt"), dayHours),
					ToDays (taskTable.GetDouble (i, "remain_drtn_hr_cnt"), dayHours),
					taskTable.GetDouble (i, "phys_complete_pct"),
					calendarId,
					ToDays (taskTable.GetDouble (i, "total_float_hr_cnt"), dayHours),
					taskTable.GetInt (i, "proj_id"));

				activities.Add (activity);

				// A duplicated task_id still adds its activity to the list, but lookups and day
				// hours keep the first row, so relationships always resolve to the first activity
				// with that id.
				if (activityById.TryAdd (taskId, activity))
					dayHoursByTask[taskId] = dayHours;

				if (taskCode != null) {
					if (codeCounts.TryGetValue (taskCode, out int seen))
						codeCounts[taskCode] = seen + 1;
					else {
						codeCounts[taskCode] = 1;
						// This list holds each code once, in order of first appearance, so the
						// duplicate findings below come out in a stable order with one finding per
						// code.
						duplicateCodes.Add (taskCode);
					}
				}
			}
		}

		foreach (string code in duplicateCodes)
			if (codeCounts[code] > 1)
				findings.Add (new XerFinding (XerFindingSeverity.Warning, "DuplicateTaskCode", $"task_code '{code}' appears {codeCounts[code]} times; all activities kept.", code));

		// WBS findings are held back until here, so they follow the activity findings rather than
		// coming before them.
		findings.AddRange (wbsFindings);

		// ---- Relationships ----
		string? lagCalendar = doc.FindTable ("SCHEDOPTIONS") is XerTable sched && sched.Rows.Count > 0
		                      ? sched.GetString (0, "sched_calendar_on_relationship_lag")
		                      : null;

		List<XerRelationship> relationships = [];

		if (predTable != null) {
			for (int i = 0; i < predTable.Rows.Count; ++i) {
				XerActivity? predecessor = predTable.GetInt (i, "pred_task_id") is int pred && activityById.TryGetValue (pred, out XerActivity? p) ? p : null;
				XerActivity? successor = predTable.GetInt (i, "task_id") is int succ && activityById.TryGetValue (succ, out XerActivity? s) ? s : null;

				if (predecessor == null || successor == null) {
					findings.Add (new XerFinding (XerFindingSeverity.Warning, "DanglingPredecessor", "Relationship endpoint not found in TASK; relationship dropped.", $"TASKPRED row {i}: pred_task_id {predTable.GetString (i, "pred_task_id") ?? "?"} -> task_id {predTable.GetString (i, "task_id") ?? "?"}"));
					continue;
				}

				string? predType = predTable.GetString (i, "pred_type");
				XerRelationType type = predType switch {
					"PR_FS" => XerRelationType.FS,
					"PR_SS" => XerRelationType.SS,
					"PR_FF" => XerRelationType.FF,
					"PR_SF" => XerRelationType.SF,
					_ => XerRelationType.FS
				};

				// Only a non-null pred_type that matched none of the four known codes is reported;
				// a missing pred_type becomes finish-to-start without a finding.
				if (predType != null && type == XerRelationType.FS && predType != "PR_FS" && predType != "PR_SS" && predType != "PR_FF" && predType != "PR_SF")
					findings.Add (new XerFinding (XerFindingSeverity.Info, "UnknownRelationType", $"Unrecognised pred_type '{predType}'; treated as finish-to-start.", $"{predType} (TASKPRED row {i})"));

				// Lag is converted with the calendar named by the schedule option: the
				// successor's, a flat 24-hour day, or by default the predecessor's. An activity
				// missing from the day-hours map uses 8 hours.
				double lagDayHours = lagCalendar switch {
					"rcal_Successor" => dayHoursByTask.TryGetValue (successor.TaskId, out double successorDayHours) ? successorDayHours : 8.0,
					"rcal_24Hour"    => 24.0,
					_                => dayHoursByTask.TryGetValue (predecessor.TaskId, out double predecessorDayHours) ? predecessorDayHours : 8.0
				};
				// A missing lag reads as zero days rather than null. With 16 lag hours on an
				// 8-hour predecessor calendar, lagDays is 2.
				double lagDays = predTable.GetDouble (i, "lag_hr_cnt") is double lag
				                 ? Math.Round (lag / lagDayHours, 4)
				                 : 0.0;

				relationships.Add (new XerRelationship (predecessor.TaskId, successor.TaskId, type, lagDays, predecessor.TaskCode, successor.TaskCode));
			}
		}

		// Calendar findings are added after every activity has been read, so each unresolved
		// calendar gets one finding no matter how many activities use it.
		foreach (string code in unresolvedCalendarOrder)
			findings.Add (new XerFinding (XerFindingSeverity.Warning, "MissingCalendar", $"Calendar {code} has no usable day_hr_cnt; the 8h/day default was used.", $"clndr_id {code}"));

		// At most one cycle is reported: the first found when walking from activities in TASK
		// order.
		XerFinding? cycle = DetectCycle (activities, activityById, relationships);

		if (cycle != null)
			findings.Add (cycle);

		return new XerSchedule (project, wbsRoots, wbsById, activities, relationships, findings);

		static XerFinding? DetectCycle (
			IReadOnlyList<XerActivity> activities,
			IReadOnlyDictionary<int, XerActivity> byId,
			IReadOnlyList<XerRelationship> relationships)
		{
			string CodeOf (int taskId) => byId[taskId].TaskCode ?? taskId.ToString (CultureInfo.InvariantCulture);

			// Relationships touching a level-of-effort activity are left out of the graph;
			// only non-LOE pairs take part in cycle detection.
			Dictionary<int, List<int>> successorsOf = [];

			foreach (XerRelationship relationship in relationships) {
				// Indexing byId cannot throw here, because every projected relationship took both
				// endpoints from activityById.
				if (byId[relationship.PredecessorTaskId].Type == XerActivityType.LevelOfEffort
				    || byId[relationship.SuccessorTaskId].Type == XerActivityType.LevelOfEffort)

					continue;

				if (!successorsOf.TryGetValue (relationship.PredecessorTaskId, out List<int>? list))
					successorsOf[relationship.PredecessorTaskId] = list = [];

				list.Add (relationship.SuccessorTaskId);
			}

			if (successorsOf.Count == 0)
				return null;

			Dictionary<int, byte> state = [];
			List<int> path = [];
			Stack<(int Node, int Child)> stack = [];

			// Only activities with outgoing edges start a walk; an activity with none cannot begin
			// a cycle.
			foreach (XerActivity start in activities)
				if (successorsOf.ContainsKey (start.TaskId) && !state.ContainsKey (start.TaskId)) {
					state[start.TaskId] = 1;
					path.Add (start.TaskId);
					stack.Push ((start.TaskId, 0));

					while (stack.Count > 0) {
						(int node, int child) = stack.Pop ();

						// Each stack frame holds a node and the index of its next child to visit.
						// Pushing the frame back with the index advanced before descending gives
						// an iterative depth-first search without recursion.
						if (successorsOf.TryGetValue (node, out List<int>? children) && child < children.Count) {
							stack.Push ((node, child + 1));

							int next = children[child];
							byte nextState = state.TryGetValue (next, out byte ns) ? ns : (byte)0;

							// A child already on the current path closes a cycle. The path slice
							// from that child to the end, plus the child again, gives the loop,
							// for example A -> B -> C -> A.
							if (nextState == 1) {
								List<string> cycleCodes = [];

								for (int i = path.IndexOf (next); i < path.Count; ++i)
									cycleCodes.Add (CodeOf (path[i]));

								cycleCodes.Add (CodeOf (next));

								return new XerFinding (
									XerFindingSeverity.Warning,
									"CycleDetected",
									"Relationship logic contains a cycle.",
									string.Join (" -> ", cycleCodes));
							}

							if (nextState == 0) {
								state[next] = 1;
								path.Add (next);
								stack.Push ((next, 0));
							}
						} else {
							// All children are done, so the node leaves the path; path always
							// mirrors the grey nodes on the stack.
							state[node] = 2;
							path.RemoveAt (path.Count - 1);
						}
					}
				}

			return null;
		}
	}

	// ------------------------------------------------------------------
	// Helpers
	// ------------------------------------------------------------------

	/// <summary>
	/// Records a finding of <paramref name="missingSeverity"/> when <paramref name="table"/> is absent,
	/// or an info finding per expected column it lacks (see <see cref="XerTable.HasField"/>).
	/// This is pure observability, never a thrown error.
	/// </summary>
	private static void ValidateTable (
		XerTable? table,
		string tableName,
		XerFindingSeverity missingSeverity,
		string[] expectedFields,
		List<XerFinding> findings)
	{
		if (table == null) {
			findings.Add (new XerFinding (missingSeverity, "MissingTable", "Table '" + tableName + "' not found in the export.", tableName));

			return;
		}

		foreach (string field in expectedFields)
			if (!table.HasField (field))
				findings.Add (new XerFinding (XerFindingSeverity.Info, "MissingField", $"Table '{tableName}' has no '{field}' column; its values read as null.", tableName + "." + field));
	}

	/// <summary>
	/// <see cref="XerTable.GetDate"/> plus one finding when the column has a non-empty value that
	/// fails to parse, so a lossy read never goes unreported.
	/// </summary>
	private static DateTime? ReadDate (XerTable? table, int row, string field, List<XerFinding> findings, string context)
	{
		// Callers pass a non-null table; an absent value returns null without a finding, so only a
		// present value that fails to parse is reported.
		string? raw = table!.GetString (row, field);

		if (raw == null)
			return null;

		DateTime? parsed = table.GetDate (row, field);

		if (parsed == null)
			findings.Add (new XerFinding (XerFindingSeverity.Warning, "DateParseFailed", "Date value '" + raw + "' failed to parse; read as null.", context));

		return parsed;
	}

	/// <summary>
	/// Hours per day for <paramref name="calendarId"/> (the row id), or 8 when that calendar has no
	/// usable positive <c>day_hr_cnt</c>. An unusable id, or when there is no id the raw value
	/// <paramref name="fallback"/> as written, is recorded once so activities sharing it aggregate
	/// into one <c>MissingCalendar</c> finding.
	/// </summary>
	private static double ResolveDayHours (
		int? calendarId,
		string? fallback,
		Dictionary<int, double?> calendars,
		HashSet<string> seenUnresolved,
		List<string> orderedUnresolved)
	{
		if (calendarId is int id) {
			if (calendars.TryGetValue (id, out double? hours) && hours is double h && h > 0)
				return h;

			// The key is the invariant text of the id, so it and a raw fallback string share one
			// set of findings.
			string key = id.ToString (CultureInfo.InvariantCulture);

			if (seenUnresolved.Add (key))
				orderedUnresolved.Add (key);

			return 8.0;
		}

		// With no parseable id, the raw clndr_id text is recorded as written; a null raw value
		// still gets 8 hours but no finding.
		if (fallback != null && seenUnresolved.Add (fallback))
			orderedUnresolved.Add (fallback);

		return 8.0;
	}

	/// <summary>
	/// The parent node of <paramref name="n"/> when its <c>parent_wbs_id</c> resolves to another
	/// node; null when it is missing, unresolved or names the node itself. Also the step up the
	/// parent-cycle walk in <see cref="From"/>.
	/// </summary>
	private static XerWbsNode? ParentOf (XerWbsNode n, IReadOnlyDictionary<int, XerWbsNode> wbsById)
	{
		if (n.ParentWbsId is int parentId && parentId != n.WbsId && wbsById.TryGetValue (parentId, out XerWbsNode? parent))
			return parent;

		return null;
	}
}
