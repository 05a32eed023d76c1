using System;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;

namespace Telbevex.Desktop.WBS
{
	/// <summary>
	/// Bridges a work package and its rollup data into a WorkPackageProgress.
	/// </summary>
	public static class WorkPackageProgressFactory
	{
		/// <summary>
		/// Build a WorkPackageProgress from a WorkPackage and its rollup data.
		/// </summary>
		/// <param name="wp">The WP Obj (provides Title, TaskCode).</param>
		/// <param name="rollup">The rollup data; may be null.</param>
		/// <param name="weights">Weights to use; null = Default.</param>
		public static WorkPackageProgress FromRollup(
			WorkPackage wp,
			WbsWorkPackageRollup rollup,
			ProgressWeights weights)
		{
			// The work package is required; the rollup may be null, and every rollup figure then
			// falls back to zero or null.
			ArgumentNullException.ThrowIfNull(wp);
			weights ??= ProgressWeights.Default;

			return new WorkPackageProgress(
				taskCode: wp.TaskCode ?? "",
				activityCount: rollup?.ActivityCount ?? 0,
				approvedCount: rollup?.ApprovedCount ?? 0,
				startedCount: rollup?.StartedCount ?? 0,
				planStart:    rollup?.StartedTicks is long startedTicks ? new DateTime(startedTicks) : null,
				currentStart: rollup?.AcceptedTicks is long acceptedTicks ? new DateTime(acceptedTicks) : null,
				title:        wp.D,
				stateCounts:  rollup?.StateCounts,
				weights:      weights);
		}
	}
}
