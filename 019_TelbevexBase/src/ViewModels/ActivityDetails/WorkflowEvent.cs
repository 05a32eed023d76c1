using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// One workflow event: the state it moved to, the team it applied to, who recorded it and when.
/// </summary>
public readonly record struct WorkflowEvent(
    int StateAfter,
    int TeamAeId,
    int UserTelbevexId,
    string? UserName,
    DateTime DateLastModified);

/// <summary>
/// An approval of a workflow step: when it was recorded, and who approved it.
/// </summary>
public sealed record WorkflowApproval(DateTime DateLastModified, string? ApprovedName, int ApprovedUserTelbevexId)
{
    /// <summary>
    /// The approval's date as shown beside the step.
    /// </summary>
    public string ApprovedDateText => WorkflowSteps.ApprovedDateText(DateLastModified);
}
