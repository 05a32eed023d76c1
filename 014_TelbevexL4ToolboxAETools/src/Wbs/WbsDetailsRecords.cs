using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Activity instance + per-instance started/accepted ticks.
/// </summary>
public sealed record WbsActivityWithTimes(ActivityInstance Activity, long? StartedTicks, long? AcceptedTicks);

/// <summary>Per-week signoff count row.</summary>
public sealed record WbsWeeklySignature(DateTime WeekStart, int Count);

/// <summary>
/// Activities under a WP plus aggregate status timestamps and per-week signoff counts.
/// </summary>
public sealed record WbsWorkPackageActivities(
    List<WbsActivityWithTimes> Activities,
    int MaxRows,
    int TotalRows,
    long? StartedTicks,
    long? AcceptedTicks,
    long? LastSignedTicks,
    List<WbsWeeklySignature> Signatures);
