namespace Telbevex.Base.Business.Xer;

/// <summary>The header project of an XER file (its PROJECT row); every field is null when absent.</summary>
/// <param name="DataDate">PROJECT.last_recalc_date: the schedule's data date.</param>
public sealed record XerProject(
    int? ProjId,
    string? ShortName,
    DateTime? PlanStart,
    DateTime? PlanFinish,
    DateTime? DataDate);
