namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>Input row for <see cref="BookActualHoursTool"/> — one line per assignment.</summary>
/// <param name="AssignmentId">Assignment the timesheet line books against.</param>
/// <param name="Hours">Actual hours booked for that assignment.</param>
/// <param name="PreviousHours">Previously booked hours, if known.</param>
public sealed record BookActualHoursLineInput(int AssignmentId, double Hours, double? PreviousHours);
