/*
 * Presents a record's value as a nullable DateTime for date editing. Writes are stored as UTC tick
 * counts, the cell has a fixed width of 200, and value refreshes raise ValueDate.
 */
using Telbevex.Base.Objects;
using System;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.PrismEventAggregator;
using CustomChromeLibrary;
using Prism.Events;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class DateCell_VM : DataRec_VM
  {
    #region public properties

    public DateTime? ValueDate
    {
      get
      {
        return dr.vDate();
      }
      set
      {
        // The local time is converted to UTC before its ticks are stored, so reads through vDate
        // see the UTC instant.
        if (value == null) dr.v = null;
        else dr.v = ((DateTime)value).ToUniversalTime().Ticks;
      }
    }

    #endregion

    #region ctors

    public DateCell_VM(DataAtt da, DataRec dr, bool isEditable, int col)
      : base(da, dr, isEditable, col)
    {
    }

    #endregion

    #region BaseClass Implementation

    public override void CalcMyWidthUsingVM()
    {
      CellWidth = 200;
    }

		#endregion

		#region BaseClass Method Extending

		public override void RaiseValueChanged()
    {
      base.RaisePropertyChanged(nameof(ValueDate));
    }

    #endregion
  }
}
