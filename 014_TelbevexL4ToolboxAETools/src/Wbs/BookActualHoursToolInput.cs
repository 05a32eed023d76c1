namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>Input for <see cref="BookActualHoursTool"/> (BookActualHours).</summary>
/// <param name="ActivityInstanceId">Instance booked against.</param>
/// <param name="Lines">Per-assignment timesheet lines.</param>
/// <param name="TotalHours">Total hours booked.</param>
public sealed record BookActualHoursToolInput(
    int ActivityInstanceId,
    IReadOnlyList<BookActualHoursLineInput> Lines,
    double TotalHours);
