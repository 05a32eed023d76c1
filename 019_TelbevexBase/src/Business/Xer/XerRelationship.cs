namespace Telbevex.Base.Business.Xer;

/// <summary>
/// 映射自XER中的TASKPRED表，表述作业间逻辑关系
/// </summary>
public sealed record XerRelationship(
    int PredecessorTaskId,
    int SuccessorTaskId,
    XerRelationType Type,
    double LagDays,
    string? PredecessorCode,
    string? SuccessorCode);
