using System;
using System.Collections.Generic;
using System.Data;
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    /// <summary>
    /// Extensions for building and querying the ActivityStateSnapshot table
    /// from ActivityUpdateExchange and Change Tracking data.
    /// </summary>
    public static class EActivityStateTimeline
    {
        /// <summary>
        /// Rebuilds the entire ActivityStateSnapshot table from scratch.
        /// Walks backward through time from today to the earliest available data.
        /// Records a snapshot every Sunday (weekly buckets).
        /// </summary>
        public static void RebuildSnapshots(DbConn dbAE, int scopeId = 0, string tempTableRef = null,
            Action<string, int, int> onProgress = null)
        {
            // Step 1: Clear existing snapshots for this scope
            if (onProgress != null) onProgress("Clearing old snapshots...", 0, 0);
            // The IF OBJECT_ID guard lets a first rebuild run before the snapshot table exists;
            // the delete is limited to this scope, so other scopes keep their rows.
            dbAE.ExNq($@"IF OBJECT_ID('tblActivityStateSnapshot','U') IS NOT NULL DELETE FROM tblActivityStateSnapshot WHERE ScopeId = {scopeId}", 30, true);

            // Step 2: Load current state of all activities in scope
            if (onProgress != null) onProgress("Loading current activity states...", 0, 0);
            // With a temp table the scope is just the activities listed in it; without one every
            // object of type 611 is included.
            string stateSql = (tempTableRef != null)
                ? $"SELECT o.id, o.c FROM tblObj o INNER JOIN {QuoteTempTable(tempTableRef)} t ON o.id = t.Activity_id WHERE o.a = 611"
                : "SELECT id, c FROM tblObj WHERE a = 611";
            var stateTable = dbAE.ExDt(stateSql);
            // No activities means nothing to count, so the method returns before any history is
            // loaded or any row is written.
            if (stateTable == null || stateTable.Rows.Count == 0) return;

            // Working state dictionary: activityId -> currentStateTypeId
            var currentStates = new Dictionary<int, int>(stateTable.Rows.Count);
            // The row values are unboxed straight to int, so a null or non-int id or c column
            // throws here.
            foreach (DataRow row in stateTable.Rows)
                currentStates[(int)row["id"]] = (int)row["c"];

            // Step 3: Load all ActivityUpdateExchange events with change timestamps, ordered most recent first
            if (onProgress != null) onProgress("Loading event history...", 0, 0);
            // The same temp table narrows the events, so only the activities in scope contribute
            // history.
            string scopeJoin = (tempTableRef != null)
                ? $"INNER JOIN {QuoteTempTable(tempTableRef)} t ON r.idP = t.Activity_id"
                : "";
            // Only creation changes of type 614 objects are read, and they are ordered jalnovik
            // first because the walk undoes events starting from the present.
            string updateSql = $@"
            SELECT r.idP AS ActivityId, ude.b AS StateBefore, ude.c AS StateAfter,
                   ude.e AS Category, changes.ChangeDateTime
            FROM tblRel r
            {scopeJoin}
            INNER JOIN tblObj ude ON r.idC = ude.id AND ude.a = 614
            INNER JOIN tblChanges changes ON ude.id = changes.SourceId
                AND changes.SourceTable = 2 AND changes.ChangeType = 1
            WHERE r.rtA = 39
              AND ude.e IN (2,
                           8,
                           3)
            ORDER BY changes.ChangeDateTime DESC";
            var updateTable = dbAE.ExDt(updateSql);
            // A null event table counts as zero events; the current-state snapshot is still
            // recorded.
            int totalUpdates = updateTable?.Rows.Count ?? 0;
            if (onProgress != null) onProgress($"Processing {totalUpdates:N0} events across {currentStates.Count:N0} activities...", 0, totalUpdates);

            // Step 4: Walk backward week by week, recording snapshots
            var snapshots = new List<(DateTime date, int state, int count)>();

            // Start from the current week boundary
            DateTime nextWeekSunday = PreviousOrCurrentSunday(DateTime.UtcNow);

            // Record the current state as the first snapshot
            RecordSnapshot(nextWeekSunday, currentStates, snapshots);

            // The current week is already recorded, so the next boundary to emit is the Sunday
            // before it.
            DateTime snapshotDate = nextWeekSunday.AddDays(-7);

            if (updateTable != null)
            {
                int processed = 0;
                int lastProgressUpdate = 0;

                foreach (DataRow row in updateTable.Rows)
                {
                    // Emit snapshots for any Sunday boundaries we've crossed before this event
                    DateTime changeDateTime = (DateTime)row["ChangeDateTime"];
                    // Every Sunday boundary later than this event is recorded before the event is
                    // undone, so a week with no events repeats the last counts.
                    while (changeDateTime < snapshotDate)
                    {
                        RecordSnapshot(snapshotDate, currentStates, snapshots);
                        snapshotDate = snapshotDate.AddDays(-7);
                    }

                    int actId = (int)row["ActivityId"];
                    int stateBefore = (int)row["StateBefore"];
                    int stateAfter = (int)row["StateAfter"];
                    int category = (int)row["Category"];

                    // Events for activities not loaded in step 2 are skipped, because that
                    // activity had no current state to undo.
                    if (currentStates.ContainsKey(actId))
                    {
                        // Categories 8 and 3 mark the activity as absent before the event, so it
                        // drops out of the earlier counts; category 2 steps back to the state
                        // before.
                        bool terminalEvent = category == 8 ||
                                             category == 3;

                        if (terminalEvent)
                        {
                            // Activity no longer tracked before this event
                            currentStates.Remove(actId);
                        }
                        else
                        {
                            // Revert to previous state by popping the most recent state change
                            currentStates[actId] = stateBefore;
                        }
                    }

                    processed++;
                    // Progress is reported about every 5000 events, for example at 5000, 10000 and
                    // 15000, so the callback stays cheap.
                    if (processed - lastProgressUpdate >= 5000)
                    {
                        if (onProgress != null)
                            onProgress($"Processing events... ({processed:N0} / {totalUpdates:N0})", processed, totalUpdates);
                        lastProgressUpdate = processed;
                    }
                }
            }

            // Record final snapshot at the earliest point
            if (currentStates.Count > 0)
                RecordSnapshot(snapshotDate, currentStates, snapshots);

            // Step 5: Bulk-insert snapshots
            if (onProgress != null) onProgress($"Saving {snapshots.Count:N0} snapshot rows...", totalUpdates, totalUpdates);

            // Statements are sent in groups of 200; with 450 rows that makes three calls of 200,
            // 200 and 50.
            if (snapshots.Count > 0)
            {
                // Insert in batches to avoid oversized queries
                var sb = new System.Text.StringBuilder();
                int batchCount = 0;
                foreach (var snap in snapshots)
                {
                    // The date is written as yyyy-MM-dd so it does not depend on the server's date
                    // format.
                    sb.AppendLine($"INSERT INTO tblActivityStateSnapshot (SnapshotDate, ScopeId, State, ActivityCount) VALUES ('{snap.date:yyyy-MM-dd}', {scopeId}, {snap.state}, {snap.count});");
                    batchCount++;
                    if (batchCount >= 200)
                    {
                        dbAE.ExNq(sb.ToString(), 30, true);
                        sb.Clear();
                        batchCount = 0;
                    }
                }
                // This flushes the rest of the batch that did not reach 200.
                if (batchCount > 0)
                    dbAE.ExNq(sb.ToString(), 30, true);
            }

            if (onProgress != null) onProgress("Rebuild complete.", totalUpdates, totalUpdates);
        }

        /// <summary>
        /// Gets the rebuild status and summary of available timeline data.
        /// </summary>
        public static List<ActivityStateTimelineRow> GetTimelineSummary(DbConn dbAE, int scopeId = 0)
        {
            // Rows come back ordered by date and then state, ready for charting.
            string sql = $@"
            SELECT SnapshotDate, State, ActivityCount
            FROM tblActivityStateSnapshot
            WHERE ScopeId = {scopeId}
            ORDER BY SnapshotDate, State";

            var table = dbAE.ExDt(sql);
            var result = new List<ActivityStateTimelineRow>();
            // A null result gives an empty list rather than null.
            if (table == null) return result;

            foreach (DataRow row in table.Rows)
            {
                result.Add(new ActivityStateTimelineRow
                {
                    SnapshotDate = (DateTime)row["SnapshotDate"],
                    State = (int)row["State"],
                    ActivityCount = (int)row["ActivityCount"]
                });
            }
            return result;
        }

        /// <summary>
        /// Checks whether the snapshot table has any data for a given scope.
        /// </summary>
        public static bool HasSnapshots(DbConn dbAE, int scopeId = 0)
        {
            try
            {
                // The count is unboxed as int, which matches the SQL COUNT type; any error,
                // including a missing table, is treated as having no data.
                object val = dbAE.ExSc($"SELECT COUNT(*) FROM tblActivityStateSnapshot WHERE ScopeId = {scopeId}", 30, true);
                return val != null && (int)val > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether the snapshot table needs rebuilding.
        /// Returns true if the most recent snapshot is more than a week older than the most recent Sunday.
        /// </summary>
        public static bool NeedsRebuild(DbConn dbAE, int scopeId = 0)
        {
            try
            {
                // Get the most recent snapshot date
                object latestObj = dbAE.ExSc($"SELECT MAX(SnapshotDate) FROM tblActivityStateSnapshot WHERE ScopeId = {scopeId}", 30, true);
                // A scope with no snapshots returns a NULL max and always needs a rebuild.
                if (latestObj == null || latestObj is DBNull) return true;

                DateTime latestSnapshot = (DateTime)latestObj;

                // Compute the most recent Sunday
                DateTime latestSunday = PreviousOrCurrentSunday(DateTime.UtcNow);

                // Rebuild is needed if the most recent snapshot is more than a week older than the most recent Sunday
                return (latestSunday - latestSnapshot).TotalDays > 7;
            }
            catch
            {
                // A failed query, such as a missing table, is treated as needing a rebuild.
                return true;
            }
        }

        // ============================================================
        // HELPERS
        // ============================================================

        private static void RecordSnapshot(DateTime periodDate,
            Dictionary<int, int> activityStates,
            List<(DateTime date, int state, int count)> snapshots)
        {
            // An empty state set adds no rows rather than a zero-count row.
            if (activityStates.Count == 0) return;

            // Count activities per state
            var stateCounts = new Dictionary<int, int>();
            foreach (var kvp in activityStates)
            {
                if (stateCounts.ContainsKey(kvp.Value))
                    stateCounts[kvp.Value]++;
                else
                    stateCounts[kvp.Value] = 1;
            }

            // One tuple is added per state present, and states with no activities are left out.
            foreach (var stateCount in stateCounts)
            {
                snapshots.Add((periodDate, stateCount.Key, stateCount.Value));
            }
        }

        private static DateTime PreviousOrCurrentSunday(DateTime date)
        {
            // DayOfWeek numbers Sunday as 0, so a Sunday maps to itself; a Wednesday (3) goes back
            // three days.
            int diff = (int)date.DayOfWeek; // Sunday = 0
            return date.Date.AddDays(-diff);
        }

        private static string QuoteTempTable(string name)
        {
            // The name is wrapped as a global temp table, and any ] is doubled so the name cannot
            // end the bracket early.
            return "[##" + name.Replace("]", "]]") + "]";
        }
    }
}
