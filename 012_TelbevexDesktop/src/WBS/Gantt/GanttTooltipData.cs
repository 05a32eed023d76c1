namespace Telbevex.Desktop.WBS.Gantt;

/// <summary>
/// Data required to render a tooltip for a Gantt bar hover.
/// </summary>
public class GanttTooltipData
{
    /// <summary>Display name of the node (task/WE/project).</summary>
    public string Name { get; set; } = "";

    /// <summary>Planned/scheduled start date.</summary>
    public DateTime? PlannedStart { get; set; }

    /// <summary>Planned/scheduled finish date.</summary>
    public DateTime? PlannedFinish { get; set; }

    /// <summary>Planned duration in days.</summary>
    public double DurationDays { get; set; }

    /// <summary>Actual start date.</summary>
    public DateTime? ActualStart { get; set; }

    /// <summary>Actual finish date.</summary>
    public DateTime? ActualFinish { get; set; }

    /// <summary>Progress percentage (0.0–1.0).</summary>
    public double Progress { get; set; }

    /// <summary>
    /// Factory: builds tooltip data from a GanttRow using the bar's pre-aggregated
    /// planned range for correct summary rendering.
    /// </summary>
    public static GanttTooltipData FromRow(GanttRow row)
    {
        // Rows without a bar still get a tooltip with their name, null dates and zero for duration
        // and progress.
        var bar = row.Bar;
        return new GanttTooltipData
        {
            Name = row.Name,
            PlannedStart = bar?.EarliestStart,
            PlannedFinish = bar?.EarliestFinish,
            DurationDays = bar?.PlannedDurationDays ?? 0,
            ActualStart = bar?.ActualStart,
            ActualFinish = bar?.ActualFinish,
            Progress = bar?.Progress ?? 0
        };
    }
}
