using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.WBS.Gantt
{
    /// <summary>
    /// Computes the row and bar layout for the Gantt chart.
    /// 
    /// For WorkPackage nodes, reads data from the loaded WorkPackage object:
    ///   - StartDate_planned  → planned bar X position
    ///   - FinishDate_planned / DurationInDays_planned → planned bar width
    ///   - StartDate_actual  → actual overlay bar X position
    ///   - FinishDate_actual → actual overlay bar width
    ///   - DueDate_planned  → due date marker X position
    /// 
    /// For folder nodes, uses the folder rollup cache —
    /// shows a summary bar from earliest descendant start to latest descendant finish.
    /// </summary>
    public class GanttLayout
    {
        public List<GanttRow> Rows { get; private set; } = new();
        public GanttTimeScale TimeScale { get; private set; } = null!;

        // ─────────────────────────────────────────────────────────────
        // Compute: tree → rows + bars
        // ─────────────────────────────────────────────────────────────

        /// <summary>
        /// Computes the complete Gantt layout.
        /// Builds the rows, derives the timescale range from the schedule data,
        /// computes the bars per row and finally the pixel positions.
        /// </summary>
        /// <param name="treeNodes">Visible tree nodes with schedule metadata attached.</param>
        /// <param name="timeScale">Timescale to populate. Start/end are derived from the data.</param>
        /// <param name="folderRollupById">
        /// Pre-computed folder rollup cache. For folder rows, the bar is computed as
        /// the horizontal extent from the earliest descendant start to the latest descendant
        /// finish. Pass null to leave folder rows without bars.
        /// </param>
        public static GanttLayout Compute(List<GanttInputNode>? treeNodes, GanttTimeScale timeScale,
            Dictionary<int, WbsFolderRollup>? folderRollupById)
        {
            // The layout keeps the same time scale instance that the passes below mutate, so
            // callers see the final range through either reference.
            var layout = new GanttLayout { TimeScale = timeScale };

            // With no nodes the time scale is left as it was and the layout has no rows.
            if (treeNodes == null || treeNodes.Count == 0)
            {
                const string fn1 = "GanttLayout.Compute";
                WBSDiagnostics.Log(fn1, $"early-out: treeNodes is null or empty (count={treeNodes?.Count ?? 0})");
                return layout;
            }

            int wpNodes = treeNodes.Count(n => n.ObjType == ObjTypes.WorkPackage);
            // Counts work packages whose system attributes carry loaded records; it only feeds the
            // diagnostic log.
            int wpNodesWithObj = treeNodes.Count(n => n.WorkPackageObj != null && n.WorkPackageObj.SystemAtts.Any(a => a.DataRec != null));
            const string fn = "GanttLayout.Compute";
            WBSDiagnostics.Log(fn, $"ENTRY treeNodes={treeNodes.Count} (WP nodes={wpNodes}, hydrated={wpNodesWithObj}), folderRollups={folderRollupById?.Count ?? 0}");
            int rowIndex = 0;

            double currentY = 0;
            var nodeRowMap = new Dictionary<int, GanttRow>();

            // ── Pass 1a: Build rows and collect raw date ranges ──
            DateTime? overallEarliest = null;
            DateTime? overallLatest = null;

            foreach (var node in treeNodes)
            {
                // Hidden nodes get no row and take no vertical space, but they still contribute
                // dates in the range pass below.
                if (!node.IsVisible) continue;

                // Proof cards get a 380px tall row.
                double rowHeight = node.IsProofCard ? 380.0 : 38.0;
                var row = new GanttRow
                {
                    RowIndex = rowIndex++,
                    NodeId = node.NodeId,
                    ParentNodeId = node.ParentNodeId,
                    ObjType = node.ObjType,
                    Name = node.Name,
                    Level = node.Level,
                    IsExpanded = node.IsExpanded,
                    IsVisible = true,
                    ColourHex = node.ColourHex,
                    WorkPackageObj = node.WorkPackageObj,
                    Rollup = node.Rollup,
                    IsActivitySpacer = node.IsActivitySpacer,
                    IsProofCard = node.IsProofCard,
                    ProofCardForWpId = node.ProofCardForWpId,
                    Height = rowHeight,
                    Y = currentY
                };

                currentY += rowHeight;
                // Keyed by NodeId so the activity pass can find a parent row; a duplicate NodeId
                // keeps the last row, while both rows are still added to Rows.
                nodeRowMap[node.NodeId] = row;
                layout.Rows.Add(row);
            }

            // ── Pass 1b: Seed the timescale with folder rollup dates ──
            // Takes the first root folder's rollup and widens the range with its
            // planned and actual extents.
            var folderRollupById_ = folderRollupById;
            // Only the first rollup with no parent is used; other root folders contribute through
            // their work packages and their folder bars in pass 3.
            var firstRootRollup = folderRollupById_?.Values.FirstOrDefault(r => r.ParentId == null);
            if (firstRootRollup != null)
            {
                WidenRange(ref overallEarliest, ref overallLatest,
                    TicksToDate(firstRootRollup.MinPlannedStartTicks), TicksToDate(firstRootRollup.MaxPlannedFinishTicks));
                WidenRange(ref overallEarliest, ref overallLatest,
                    TicksToDate(firstRootRollup.MinActualStartTicks), TicksToDate(firstRootRollup.MaxActualFinishTicks));
            }

            // Leaf range — WP planned bounds + actual bounds.
            foreach (var node in treeNodes)
            {
                var wp = node.WorkPackageObj;
                if (wp == null) continue;

                if (wp.StartDate_planned.HasValue)
                {
                    if (!overallEarliest.HasValue || wp.StartDate_planned.Value < overallEarliest.Value)
                        overallEarliest = wp.StartDate_planned.Value;
                }
                if (wp.FinishDate_planned.HasValue)
                {
                    if (!overallLatest.HasValue || wp.FinishDate_planned.Value > overallLatest.Value)
                        overallLatest = wp.FinishDate_planned.Value;
                }

                // Also consider actual dates - they might fall outside the planned range
                if (wp.StartDate_actual.HasValue && (!overallEarliest.HasValue || wp.StartDate_actual.Value < overallEarliest.Value))
                    overallEarliest = wp.StartDate_actual.Value;
                if (wp.FinishDate_actual.HasValue && (!overallLatest.HasValue || wp.FinishDate_actual.Value > overallLatest.Value))
                    overallLatest = wp.FinishDate_actual.Value;
            }

            // Set the time scale range from actual data with padding
            timeScale.SetRangeFromSchedule(overallEarliest, overallLatest);

            WBSDiagnostics.Log("GanttLayout.Compute",
                $"Step 2 timescale: earliest={overallEarliest:yyyy-MM-dd}, latest={overallLatest:yyyy-MM-dd} → ProjectStart={timeScale.ProjectStart:yyyy-MM-dd}, ProjectEnd={timeScale.ProjectEnd:yyyy-MM-dd}");

            // ── Pass 2a: WorkPackage and folder bars ──
            foreach (var row in layout.Rows)
            {
                if (row.ObjType == ObjTypes.WorkPackage)
                {
                    row.Bar = ComputeWorkPackageBar(row, timeScale);
                }
                else if (row.ObjType == ObjTypes.Folder)
                {
                    // Folder rows derive their bar from the descendant rollup.
                    row.Bar = ComputeFolderSummaryBar(row, timeScale, folderRollupById_);
                }
            }

            // ── Pass 2b: Activity spacer bars (synthetic) ──
            // Activities have no schedule data of their own. Give each Activity
            // row a synthetic bar that echoes its parent row's bar span, so the
            // timeline still shows alignment per activity.
            var childrenByParent = new Dictionary<int, List<GanttRow>>();
            foreach (var row in layout.Rows)
            {
                if (row.ObjType == ObjTypes.ActivityInstance && row.ParentNodeId.HasValue)
                {
                    if (!childrenByParent.TryGetValue(row.ParentNodeId.Value, out var kids))
                        childrenByParent[row.ParentNodeId.Value] = kids = new List<GanttRow>();
                    kids.Add(row);
                }
            }
            // Activity bars copy the parent's span, so an activity whose parent has no bar, or is
            // not a row, gets no bar.
            foreach (var (parentNodeId, kids) in childrenByParent)
            {
                if (!nodeRowMap.TryGetValue(parentNodeId, out var parentRow)) continue;
                if (parentRow.Bar is null) continue;
                // A parent bar without dates falls back to the whole project span.
                var start = parentRow.Bar.EarliestStart ?? timeScale.ProjectStart;
                var finish = parentRow.Bar.EarliestFinish ?? timeScale.ProjectEnd;
                // Clamped to at least one day, so an activity under a milestone parent is not
                // itself treated as a milestone.
                double durDays = Math.Max(1, (finish - start).TotalDays);
                foreach (var child in kids)
                {
                    var spacer = CreateBarFromDates(child, start, finish, durDays, timeScale);
                    spacer.EarliestStart = start;
                    spacer.EarliestFinish = finish;
                    child.Bar = spacer;
                    // Once the activity has a real bar, the row is no longer marked as a spacer.
                    child.IsActivitySpacer = false;
                }
            }

            // ── Pass 3: Derive overall date range from bar date ranges ──
            foreach (var row in layout.Rows)
            {
                if (row.Bar?.EarliestStart != null && (!overallEarliest.HasValue || row.Bar.EarliestStart < overallEarliest.Value))
                    overallEarliest = row.Bar.EarliestStart;
                if (row.Bar?.EarliestFinish != null && (!overallLatest.HasValue || row.Bar.EarliestFinish > overallLatest.Value))
                    overallLatest = row.Bar.EarliestFinish;
                if (row.Bar?.ActualStart != null && (!overallEarliest.HasValue || row.Bar.ActualStart < overallEarliest.Value))
                    overallEarliest = row.Bar.ActualStart;
                if (row.Bar?.ActualFinish != null && (!overallLatest.HasValue || row.Bar.ActualFinish > overallLatest.Value))
                    overallLatest = row.Bar.ActualFinish;
            }

            // ── Pass 4: Set the final time scale range ──
            timeScale.SetRangeFromSchedule(overallEarliest, overallLatest);

            // ── Pass 5: Compute pixel positions ──
            layout.RecalculatePixelPositions(timeScale);

            int barsComputed = layout.Rows.Count(r => r.Bar != null);
            int wpBars = layout.Rows.Count(r => r.ObjType == ObjTypes.WorkPackage && r.Bar != null);
            int fBars = layout.Rows.Count(r => r.ObjType == ObjTypes.Folder && r.Bar != null);
            int actualOverlays = layout.Rows.Count(r => r.Bar?.HasActual == true);
            WBSDiagnostics.Log(fn, $"DONE rows={layout.Rows.Count}, bars={barsComputed} (WP={wpBars} F={fBars}, withActualOverlay={actualOverlays}), finalScale={timeScale.ProjectStart:yyyy-MM-dd}→{timeScale.ProjectEnd:yyyy-MM-dd}");
            return layout;
        }

        // ── Bar computation per node type ───────────────────────────

        /// <summary>
        /// Computes the bar for a WorkPackage node using its loaded data.
        /// Planned bar comes from StartDate_planned + FinishDate_planned (or DurationInDays_planned).
        /// Actual overlay comes from StartDate_actual + FinishDate_actual.
        /// Planned-first; when planned is empty the bar is painted from
        /// StartDate_actual instead and no overlay is drawn.
        /// </summary>
        private static GanttBar? ComputeWorkPackageBar(GanttRow row, GanttTimeScale timeScale)
        {
            var wp = row.WorkPackageObj;
            DateTime start;
            DateTime end;
            double durationDays;
            bool usedActualFallback = false;

            if (wp?.StartDate_planned != null)
            {
                start = wp.StartDate_planned.Value;
                // A planned finish earlier than the planned start is ignored, and the end is then
                // derived from the duration.
                if (wp.FinishDate_planned != null && wp.FinishDate_planned.Value >= start)
                {
                    end = wp.FinishDate_planned.Value;
                    // An explicit planned duration wins over the weekday count; for example,
                    // Monday to the next Monday counts 5.
                    durationDays = wp.DurationInDays_planned ?? CountWorkingDaysBetween(start, end);
                }
                else
                {
                    durationDays = wp.DurationInDays_planned ?? 0.0;
                    end = durationDays > 0
                        ? AddWorkingDays(start, durationDays)
                        : start;
                }
            }
            else if (wp?.StartDate_actual != null)
            {
                start = wp.StartDate_actual.Value;
                // With no actual finish the bar collapses to its start; CreateBarFromDates then
                // makes it a milestone only if the actual duration is zero or less.
                end = wp.FinishDate_actual ?? start;
                durationDays = wp.DurationInDays_actual ?? 0;
                usedActualFallback = true;
            }
            else
            {
                return null;
            }

            var bar = CreateBarFromDates(row, start, end, durationDays, timeScale);
            // WP-side source of truth for the row's date range.
            bar.EarliestStart = start;
            bar.EarliestFinish = end;

            // Only paint the actual overlay when planned was the primary source.
            if (wp != null && wp.StartDate_actual.HasValue && !usedActualFallback)
            {
                bar.HasActual = true;
                bar.ActualStart = wp.StartDate_actual;
                bar.ActualFinish = wp.FinishDate_actual;
                bar.ActualX = timeScale.DateToX(wp.StartDate_actual.Value);
                // An actual start without a finish gets a fixed 8 pixel stub to show that work is
                // in progress.
                bar.ActualWidth = wp.FinishDate_actual.HasValue
                    ? Math.Max(timeScale.DurationToWidth(wp.StartDate_actual.Value, wp.FinishDate_actual.Value), 2)
                    : 8;
            }

            if (wp != null)
            {
                if (wp.DueDate_planned.HasValue)
                {
                    bar.HasDueDate = true;
                    bar.DueDateX = timeScale.DateToX(wp.DueDate_planned.Value);
                }
                // Item completion progress — prefer live rollup, fall back to
                // the snapshot's CompletedCount.
                var rollup = row.Rollup;
                // The live rollup is used only when it has activities, which also avoids dividing
                // by zero.
                if (rollup is not null && rollup.ActivityCount > 0)
                {
                    bar.Progress = Math.Clamp((double)rollup.ApprovedCount / rollup.ActivityCount, 0, 1);
                }
                else if (wp.CompletedCount.HasValue && wp.CompletedCount.Value > 0)
                {
                    // CompletedCount is a 0-100 percentage.
                    bar.Progress = Math.Clamp(wp.CompletedCount.Value / 100.0, 0, 1);
                }
            }

            return bar;
        }

        /// <summary>
        /// Creates a GanttBar from a start/end date range, applying the same
        /// min-width and milestone-detection logic as the WorkPackage path.
        /// Used by both WP bars and the activity-spacer pass so the rendered
        /// geometry is consistent.
        /// </summary>
        private static GanttBar CreateBarFromDates(GanttRow row, DateTime start, DateTime end,
            double durationDays, GanttTimeScale timeScale)
        {
            // No-end + no-planned-duration = milestone. Otherwise widen to a 1d floor.
            bool isMilestone = start >= end && durationDays <= 0;
            if (start >= end && !isMilestone)
                end = start.AddDays(1);

            double x = timeScale.DateToX(start);
            // The 2 pixel floor keeps very short bars visible at coarse zoom.
            double w = isMilestone ? 0 : Math.Max(timeScale.DurationToWidth(start, end), 2);

            return new GanttBar
            {
                X = x,
                Width = w,
                ColourHex = row.ColourHex,
                IsMilestone = isMilestone,
                PlannedDurationDays = durationDays,
                EarliestStart = start,
                EarliestFinish = end,
                Label = row.Name
            };
        }

        /// <summary>
        /// Computes a folder's bar from its descendant rollup.
        ///
        /// Behaviour is "wrap the open span" rather than "each tick optional":
        ///   * BOTH planned + actual: bar spans earliest(both starts) → latest(both finishes).
        ///   * planned-only: bar spans planned early → late.
        ///   * actual-only: bar spans actual start → actual finish.
        ///   * neither: no bar at all.
        ///
        /// The descendant rollup is keyed by folder NodeId and passed in as a
        /// dictionary so layout compute stays a pure function of (rows, cache, timescale).
        /// </summary>
        private static GanttBar? ComputeFolderSummaryBar(GanttRow folderRow, GanttTimeScale timeScale,
            Dictionary<int, WbsFolderRollup>? folderRollupById)
        {
            // A folder without a rollup entry gets no bar and so adds nothing to the range.
            if (folderRollupById is null || !folderRollupById.TryGetValue(folderRow.NodeId, out var rollup))
                return null;

            // Wrap-open across planned + actual extents.
            DateTime? earliest = null;
            DateTime? latest = null;
            WidenRange(ref earliest, ref latest,
                TicksToDate(rollup.MinPlannedStartTicks), TicksToDate(rollup.MaxPlannedFinishTicks));
            WidenRange(ref earliest, ref latest,
                TicksToDate(rollup.MinActualStartTicks), TicksToDate(rollup.MaxActualFinishTicks));

            // A rollup that has only starts or only finishes still yields no bar, because both
            // ends are required.
            if (earliest is null || latest is null)
                return null;   // no dated descendants → no summary bar

            return new GanttBar
            {
                X = timeScale.DateToX(earliest.Value),
                // Min-width 2dp prevents a degenerate zero-width bar for single-day folders.
                Width = Math.Max(timeScale.DurationToWidth(earliest.Value, latest.Value), 2),
                ColourHex = folderRow.ColourHex,
                IsSummary = true,
                EarliestStart = earliest,
                EarliestFinish = latest,
                Label = folderRow.Name,
            };
        }

        /// <summary>
        /// Widens (earliest, latest) to include the given span. Both inputs are
        /// nullable — a null start or finish on this side means "no contribution
        /// from this side", not an open bound. This is the "wrap the existing
        /// range" rule used by <see cref="ComputeFolderSummaryBar"/>: planned and
        /// actual datasets fold together cleanly without either one knocking the
        /// other out.
        /// </summary>
        private static void WidenRange(ref DateTime? earliest, ref DateTime? latest,
            DateTime? start, DateTime? finish)
        {
            // Each bound is widened on its own, so a span with only a start moves the earliest
            // date and leaves the latest alone.
            if (start != null && (earliest is null || start.Value < earliest.Value))
                earliest = start;
            if (finish != null && (latest is null || finish.Value > latest.Value))
                latest = finish;
        }

        /// <summary>
        /// Converts a nullable Tick count (as stored by the rollup record) to a
        /// nullable <see cref="DateTime"/>. Nullable matches the
        /// <see cref="WidenRange"/> contract: a null field on either side means
        /// "no contribution", not "open-ended forever".
        /// </summary>
        private static DateTime? TicksToDate(long? ticks) =>
            ticks is { } t ? new DateTime(t) : (DateTime?)null;

        /// <summary>Adds working days to a start date (advancing past weekends).</summary>
        private static DateTime AddWorkingDays(DateTime start, double durationDays)
        {
            // Fractional durations are rounded, so 2.5 becomes 2 by banker's rounding, and
            // negative values count as 0.
            int days = (int)Math.Round(Math.Max(durationDays, 0));
            if (days == 0) return start;

            var result = start;
            int added = 0;
            // Counting begins the day after start, so a Friday start plus one working day lands on
            // Monday.
            while (added < days)
            {
                result = result.AddDays(1);
                if (result.DayOfWeek != DayOfWeek.Saturday && result.DayOfWeek != DayOfWeek.Sunday)
                    added++;
            }
            return result;
        }

        private static double CountWorkingDaysBetween(DateTime start, DateTime end)
        {
            // Zero when the end is not after the start; the start day itself is never counted, but
            // the end day is if it is a weekday.
            if (start >= end) return 0;
            int days = 0;
            var d = start;
            while (d < end)
            {
                d = d.AddDays(1);
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday)
                    days++;
            }
            return days;
        }

        // ── Recalculate pixel positions from dates + scale ──────────

        /// <summary>
        /// Recalculates the X/Width pixel positions of all bars using the current timeScale.
        /// Bar data (dates/durations) are stable — only pixel widths change with zoom.
        /// </summary>
        public void RecalculatePixelPositions(GanttTimeScale timeScale)
        {
            TimeScale = timeScale;
            foreach (var row in Rows)
            {
                if (row.Bar is null) continue;

                var bar = row.Bar;

                if (bar.EarliestStart.HasValue)
                {
                    bar.X = timeScale.DateToX(bar.EarliestStart.Value);

                    // Milestones keep zero width at every zoom; rendering them is left to the
                    // drawing code.
                    if (bar.IsMilestone)
                    {
                        bar.Width = 0;
                    }
                    else if (bar.EarliestFinish.HasValue)
                    {
                        // A bar that does not end after its start keeps the one-day floor
                        // CreateBarFromDates gave it; summaries keep their 2 pixel floor.
                        var finish = bar.IsSummary || bar.EarliestFinish.Value > bar.EarliestStart.Value
                            ? bar.EarliestFinish.Value : bar.EarliestStart.Value.AddDays(1);
                        bar.Width = Math.Max(timeScale.DurationToWidth(bar.EarliestStart.Value, finish), 2);
                    }
                }

                if (bar.HasActual)
                {
                    if (bar.ActualStart.HasValue)
                    {
                        bar.ActualX = timeScale.DateToX(bar.ActualStart.Value);
                        bar.ActualWidth = bar.ActualFinish.HasValue
                            ? Math.Max(timeScale.DurationToWidth(bar.ActualStart.Value, bar.ActualFinish.Value), 2)
                            : 8;
                    }
                }

                // The due marker is refreshed only when it was set at compute time and the work
                // package still has a due date.
                if (bar.HasDueDate && row.WorkPackageObj?.DueDate_planned.HasValue == true)
                {
                    bar.DueDateX = timeScale.DateToX(row.WorkPackageObj.DueDate_planned.Value);
                }
            }
        }
    }
}
