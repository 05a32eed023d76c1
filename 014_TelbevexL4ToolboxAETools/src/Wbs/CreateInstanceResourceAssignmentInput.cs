namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Input for <see cref="CreateInstanceResourceAssignmentTool"/>
/// (ResourceAssignment_CreateForInstance). One call adds a role-based resource line to an instance.
/// </summary>
/// <param name="ActivityInstanceId">Instance getting the line.</param>
/// <param name="RoleId">Resource role of the line.</param>
/// <param name="EstimatedHours">Estimated hours for the line.</param>
/// <param name="Seq">Ordering within the pool.</param>
public sealed record CreateInstanceResourceAssignmentInput(
    int ActivityInstanceId,
    int RoleId,
    double EstimatedHours,
    int Seq);
