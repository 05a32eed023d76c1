using System;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>Visual state of one lifecycle marker on the workflow Progress
/// Line.</summary>
public enum WorkflowStepState {
	/// <summary>
	/// Pending is the first member, so a step with no state set reads as Pending.
	/// </summary>
	Pending,
	Passed,
	Bypassed,
}
