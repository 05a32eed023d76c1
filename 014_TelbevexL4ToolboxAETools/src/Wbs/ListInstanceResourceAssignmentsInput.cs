/*
 * Holds the single activity-instance id for listing resource assignments.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

public sealed record ListInstanceResourceAssignmentsInput(int ActivityInstanceId);
