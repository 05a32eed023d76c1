using System.Runtime.CompilerServices;

namespace Telbevex.Desktop.WBS.Gantt;

/// <summary>
/// Represents a single Gantt chart bar (or the visual elements drawn for one row).
/// </summary>
public class GanttBar
{
    /// <summary>Left X position in pixels.</summary>
    public double X { get; set; }

    /// <summary>Width in pixels.</summary>
    public double Width { get; set; }

    /// <summary>Hex colour from WBS level palette (e.g., "#FF0000").</summary>
    public string ColourHex { get; set; } = "#607D8B";

    /// <summary>True if this is a milestone (diamond marker).</summary>
    public bool IsMilestone { get; set; }

    /// <summary>True if this is a summary/task group (span bar).</summary>
    public bool IsSummary { get; set; }

    /// <summary>Optional actual bar — only set when HasActual is true.</summary>
    public bool HasActual { get; set; }
    /// <summary>
    /// Pixel position and width of the actual bar, read only when HasActual is true; a width under
    /// 2 is drawn as 2 pixels wide.
    /// </summary>
    public double ActualX { get; set; }
    public double ActualWidth { get; set; }

    /// <summary>Progress percentage (0.0–1.0) shown as overlay on the bar.</summary>
    public double Progress { get; set; }

    /// <summary>True if this row has a due date assigned.</summary>
    public bool HasDueDate { get; set; }
    /// <summary>
    /// X pixel of the due-date triangle's tip, read only when HasDueDate is true; it is not clamped
    /// to the bar's span.
    /// </summary>
    public double DueDateX { get; set; }

    /// <summary>The earliest planned start as a DateTime (for tooltips).</summary>
    public DateTime? EarliestStart { get; set; }

    /// <summary>The earliest planned finish as a DateTime (for tooltips).</summary>
    public DateTime? EarliestFinish { get; set; }

    /// <summary>Planned duration in days (for tooltips).</summary>
    public double PlannedDurationDays { get; set; }

    /// <summary>Actual start date (for tooltips).</summary>
    public DateTime? ActualStart { get; set; }

    /// <summary>Actual finish date (for tooltips).</summary>
    public DateTime? ActualFinish { get; set; }

    /// <summary>Label text to show adjacent to the bar (optional).</summary>
    public string Label { get; set; } = "";
}
