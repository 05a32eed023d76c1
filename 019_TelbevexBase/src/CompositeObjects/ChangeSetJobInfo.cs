/*
 * Tracks one change-set job: batch counters, activity totals, lists of saved and unsaved activity
 * ids, a message and optional start and finish times. IsFinished is worked out from Status alone,
 * so no other field has to be kept in step with it.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.CompositeObjects;

public sealed class ChangeSetJobInfo
{
    public int                         JobId                { get; set; }
    /// <summary>
    /// Starts as an empty string, not null, so callers can use it without a null check.
    /// </summary>
    public string                      Name                 { get; set; } = "";
    public ChangeSetJobStatus          Status               { get; set; }
    public int                         BatchesDone          { get; set; }
    public int                         BatchesTotal         { get; set; }
    /// <summary>
    /// Both id lists start empty, so callers can add to them at once; ActivitiesSaved is a separate
    /// counter and nothing here keeps it equal to SavedActivityIds.Count.
    /// </summary>
    public List<int>                   SavedActivityIds     { get; set; } = new List<int>();
    public List<int>                   NotSavedActivityIds  { get; set; } = new List<int>();
    public int                         ActivitiesTotal      { get; set; }
    public int                         ActivitiesSaved      { get; set; }
    public string                      Message              { get; set; }
    /// <summary>
    /// Both times stay null until they are assigned.
    /// </summary>
    public DateTime?                   StartedUtc           { get; set; }
    public DateTime?                   FinishedUtc          { get; set; }
    /// <summary>
    /// Any status at or after Done counts as done. A new terminal status must be ordered after
    /// Done in the enum.
    /// </summary>
    public bool                        IsFinished           => Status >= ChangeSetJobStatus.Done;
}
