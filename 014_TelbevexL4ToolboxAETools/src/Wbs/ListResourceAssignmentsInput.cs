using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// One resource/estimate line of a MoldingRuleKey breakdown: an assignment of one resource-role
/// for an estimated effort per unit of the ruled dimension. ListInstanceResourceAssignmentsTool
/// reads the same shape off concrete activity instances.
/// </summary>
public sealed record ResourceAssignmentRow(
    int RelId,
    int AssignmentId,
    int ResourceRoleId,
    double? EstimatedHoursPerUnit,
    string? EstimatingUnitLabel,
    string? EstimatingFormula);

/// <summary>
/// Inputs for <see cref="ListResourceAssignmentsTool"/>.
///
/// Lists the resource/estimate lines of a MoldingRuleKey via
/// <c>ResourceAssignment_ListForRuleset_GET</c>. Idempotent and read-only (DbTarget.V6).
/// </summary>
/// <param name="RulesetId">The MoldingRuleKey id — pair with <see cref="ListRulesTool"/> to browse breakdowns.</param>
public sealed record ListResourceAssignmentsInput(int RulesetId);
