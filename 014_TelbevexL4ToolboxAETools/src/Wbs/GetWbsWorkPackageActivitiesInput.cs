namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Input for <see cref="GetWbsWorkPackageActivitiesTool"/>: the single Work Package to pull
/// every activity of.
/// </summary>
/// <param name="WorkPackageId">The work package to pull activities for.</param>
/// <param name="MaxRows">Row cap for the read.</param>
public sealed record GetWbsWorkPackageActivitiesInput(
    int WorkPackageId,
    int MaxRows);
