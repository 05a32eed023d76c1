namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>Identifiers of the newly created resource line.</summary>
/// <param name="AssignmentId">Persisted assignment id.</param>
/// <param name="RelId">Relation id of the new line.</param>
public sealed record CreateInstanceResourceAssignmentResult(int AssignmentId, int RelId);
