using System;

namespace Telbevex.Base.Business.Xer;

/// <summary>
/// 映射自XER中的TASK表，只关注并映射子项作业计划相关数据，其他数据概不关注
/// </summary>
public sealed record XerActivity(
    int TaskId,
    int? WbsId,
    string? TaskCode,
    string? Name,
    XerActivityType Type,
    XerActivityStatus Status,
    DateTime? PlannedStart,
    DateTime? PlannedFinish,
    DateTime? ActualStart,
    DateTime? ActualFinish,
    double? PlannedDurationDays,
    double? RemainingDurationDays,
    double? PercentComplete,
    int? CalendarId,
    double? TotalFloatDays,
    int? ProjId = null)
{
    /// <summary>
    /// 关键路径标识。总时差小于等于0时视为关键，总时差未知时为空。
    /// </summary>
    public bool? IsCritical => TotalFloatDays is double totalFloat ? totalFloat <= 0 : null;
}
