namespace Telbevex.Base.Business.Xer;

/// <summary>
/// One progress row as written into the export. <see cref="TaskName"/> is the name the target
/// schedule carries for a matched task; an unmatched code keeps its register name.
/// </summary>
public sealed record XerProgressRow(
    string? TaskCode,
    string TaskName,
    int Approved,
    int Total,
    double Percent,
    WorkPackageStatus Status,
    DateTime? ActualStart,
    DateTime? ActualFinish);
