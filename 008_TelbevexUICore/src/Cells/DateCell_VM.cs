using System;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	public class DateCell_VM : DataRec_VM
	{
		/// <summary>
		/// The cell's date. Read as a DateTime; written as the tick count of the day's
		/// DateTime at 0:00, which is what goes over the wire.
		/// </summary>
		public DateTime? ValueDate
		{
			get { return dr.vDate(); }
			set
			{
				// Stored as ticks of midnight, so any time of day from the picker is dropped.
				if (value == null)
					dr.v = null;
				else
					dr.v = ScheduleDerivation.DateAttTicks(value.Value.Date);
			}
		}

		/// <summary>
		/// ValueDate as a DateTimeOffset, for pickers that bind to that type.
		/// </summary>
		public DateTimeOffset? ValueDateOffset
		{
			get
			{
				var d = ValueDate;
				if (d == null)
					return null;
				// The date is given a zero offset so the picker shows the same calendar day in any
				// local time zone.
				return new DateTimeOffset(DateTime.SpecifyKind(((DateTime)d).Date, DateTimeKind.Unspecified), TimeSpan.Zero);
			}
			set
			{
				ValueDate = value?.Date;
			}
		}

		public DateCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
		}

		public override void CalcMyWidthUsingVM()
		{
			CellWidth = 200;
		}


		// We need to raise both ValueDate and ValueDateOffset, because different date pickers use different properties.
		public override void RaiseValueChanged()
		{
			OnPropertyChanged(nameof(ValueDate));
			OnPropertyChanged(nameof(ValueDateOffset));
		}
	}
}
