using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Desktop.WBS.Network;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.UI.Core.Toolsets;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
	public sealed partial class NetworkMap_VM : Base_VM
	{
		// ---------------------------------------------------------------------------
		// Derived schedule write-back. Each scheduled work package gets its planned
		// Start/Duration/Finish written in ONE batched SetSystemAttsManyAsync; the
		// Earned Value plan curve reads these values.
		// ---------------------------------------------------------------------------
		/// <summary>A proposed-but-not-yet-written derived plan.</summary>
		public sealed record DerivePlan(
			System.Collections.Generic.IReadOnlyList<DeriveRow> Rows,
			bool HasCycle,
			string Error)
		{
			/// <summary>Rows that will actually be written (not skipped, scheduled).</summary>
			public int WritableCount => Rows.Count(r => r.Skip is null);
		}

		public sealed record DeriveRow(
			SelectorRef_VM Node,
			string NodeTitle,
			int ActivityCount,
			int WpId,
			string WpName,
			DateTime Start,
			DateTime Finish,
			double DurationDays,
			double FloatDays,
			bool IsCritical,
			string Skip)
		{
			/// <summary>Human-readable window like "Mon 6 Mar → Fri 10 Mar (3 wd)".</summary>
			public string WindowText =>
				$"{Start:ddd d MMM} → {Finish:ddd d MMM}  ({DurationDays:0.#} wd)";

			/// <summary>
			/// Skip is given first, so a skipped row shows its reason even when it is critical.
			/// </summary>
			public string StatusText => Skip ?? (IsCritical ? "critical" : $"float {FloatDays:0.#} wd");
		}

		/// <summary>Writes the planned start, duration and finish of every writable row
		/// (not skipped, linked to a work package) and reports the result in the status.</summary>
		public async Task<string> ApplyDerivePlanAsync(DerivePlan plan)
		{
			// Rows are written only when both Skip is null and WpId is positive, so this filter
			// can be narrower than WritableCount. A null plan or a null Rows list takes the same
			// path as an empty list.
			var rows = plan?.Rows?.Where(r => r.Skip is null && r.WpId > 0).ToList();
			if (rows is null || rows.Count == 0)
			{
				Status = "Derive schedule: nothing to write.";
				return Status;
			}

			var writes = new List<DataValueWrite>();
			foreach (var row in rows)
			{
				// Each work package gets its start, duration and finish in that order. Dates go
				// through DateAttTicks, while the duration is stored as a plain double in working
				// days.
				writes.Add(new DataValueWrite(row.WpId, 1061, DataAtt.DataTypes.Date, ScheduleDerivation.DateAttTicks(row.Start)));
				writes.Add(new DataValueWrite(row.WpId, 1063, DataAtt.DataTypes.Numeric, row.DurationDays));
				writes.Add(new DataValueWrite(row.WpId, 1065, DataAtt.DataTypes.Date, ScheduleDerivation.DateAttTicks(row.Finish)));
			}

			// All three values for every row go out in one batched call. For example, 4 rows make
			// 12 writes, and the returned count is what the status reports.
			var written = await Tools.AE.SetSystemAttsManyAsync(writes);
			Status = $"Derived schedule applied — {written} value(s) written across {rows.Count} Work Package(s) (planned start/duration/finish). The Earned Value plan curve reads these.";
			return Status;
		}
	}
}
