namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// The model's input for <c>ae.activities.run-ruleset</c>. The current Ae scope
/// flows from the scope context held in the tool context's services.
/// </summary>
/// <param name="RulesetId">The ruleset's id.</param>
/// <param name="RulesetDisplayName">The ruleset's display name (for the busy label).</param>
public sealed record RunRulesetInput(int RulesetId, string RulesetDisplayName);

/// <summary>
/// The result of <c>ae.activities.run-ruleset</c>: whether the server returned a run
/// result and its summary.
/// </summary>
/// <param name="Ran"><c>true</c> when the server returned a run result (no exception).</param>
/// <param name="Summary">The server's run summary, or <c>null</c>.</param>
public sealed record RunRulesetResult(bool Ran, string? Summary);
