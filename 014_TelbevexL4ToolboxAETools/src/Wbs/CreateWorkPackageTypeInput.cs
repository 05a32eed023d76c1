namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Carries everything needed to create a work package type. When <c>ProjectId</c> or
/// <c>ParentId</c> is positive, it is passed on as the owning project or parent WBS folder.
/// </summary>
public sealed record CreateWorkPackageTypeInput(
    string Name,
    string? Description,
    int    ProjectId,
    int    ParentId);
