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
				TaskCode: wp.TaskCode ?? "",
				TotalActivities: rollup?.ActivityCount ?? 0,
				ApprovedActivities: rollup?.ApprovedCount ?? 0,
				StartedActivities: rollup?.StartedCount ?? 0,
				ActualStart:  rollup?.StartedTicks is long startedTicks ? new DateTime(startedTicks) : null,
				ActualFinish: rollup?.AcceptedTicks is long acceptedTicks ? new DateTime(acceptedTicks) : null,
				Name:         wp.D,
				StateCounts:  rollup?.StateCounts,
				Weights:      weights);
		}
	}
}
