/*
 * Time-of-day cell whose record holds a wire string, turned to and from TimeSpan by DataRowRules.
 */
using System;

using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.UI.Core.Cells
{
	public class TimeCell_VM : DataRec_VM
    {
	 	public TimeSpan? ValueTime
		{
			get { return DataRowRules.TimeFromWire(dr?.vString()); }
			set { dr.v = DataRowRules.TimeWire(value); }
		}

        public TimeCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
        {
        }

		public override void CalcMyWidthUsingVM()
		{
			CellWidth = 120;
		}

		/// <summary>
		/// Replaces the base notifications, so only ValueTime is raised after a draft or value
		/// change.
		/// </summary>
		public override void RaiseValueChanged()
		{
			OnPropertyChanged(nameof(ValueTime));
		}
	}
}
