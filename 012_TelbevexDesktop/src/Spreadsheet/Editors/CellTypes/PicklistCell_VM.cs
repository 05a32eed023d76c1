/*
 * A spreadsheet cell view model for picklist values. The constructor records the original value
 * and keeps the supplied list only for editable cells. For enum attributes it makes sure the
 * current value appears in the list: an empty value is filled from the attribute's incoming-data
 * system attribute, and a non-empty original string is added if missing. ValueString shows the
 * value only for enum attributes, and CalcMyWidthUsingVM sizes the cell to its text.
 */
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class PicklistCell_VM : DataRec_VM
  {
    #region private vars

    private List<string> _PicklistItems;

    #endregion

    #region public properties

    public string Caption1 { get; set; }

    public string Caption2 { get; set; }

    public string Caption3 { get; set; }

    public List<string> PicklistItems => _PicklistItems;

    /// <summary>
    /// For both Del and Exc, shoud be string but if it's a PLI she won't know
    /// so just do everything with the enum
    /// </summary>
    public string ValueString
    {
      get
      {
        // A missing record or a non-enum attribute shows as an empty string.
        if (dr != null && da.C == DataTypes.Enum)
          return dr.vString();
        return "";
      }
      set
      {
        // Writes go to the base property unchanged.
        base.ValueString = value;
      }
    }

    #endregion

    #region ctors

    public PicklistCell_VM(DataAtt da, DataRec dr, bool isEditable, int col, List<string> pickListItems) : base(da, dr, isEditable, col)
    {
      if (dr != null)
        _originalValue = dr.v; // #TICKET-5604

      // For read-only cells or a null list, _PicklistItems stays null and the additions below are
      // skipped.
      if (isEditable && pickListItems != null) _PicklistItems = pickListItems;

      if (da.C == DataTypes.Enum && dr != null)
      {
        if (dr.vString() == "")
        {
          var incoming_data = da.SystemAtts[(int)SystemAttOffsetEnum.IncomingData].DataRec;
          if (incoming_data != null && incoming_data.vString().Length > 0)
          {
            string str = incoming_data.ToString();
            // The incoming value replaces the empty value on the record itself, not only in the
            // list.
            this.dr.v = str;
            if (_PicklistItems != null && !_PicklistItems.Contains(str))
            {
              _PicklistItems.Add(str);
            }
          }
        }
        else if (_originalValue != null && _originalValue is string)
        {
          string str = (string)_originalValue;
          // Empty strings and values already listed are not added, so the list gets no duplicates
          // from here.
          if (_PicklistItems != null && str.Length>0 && !_PicklistItems.Contains(str))
          {
            _PicklistItems.Add(str);
          }
        }
      }
    }

    #endregion

    #region BaseClass Implementation

    public override void CalcMyWidthUsingVM()
    {
			// Cells with a null record or empty text get a fixed width of 100.
			if (dr != null && dr.vString().Length > 0)
			{
				// Measured text width in Arial at size 12, plus 50; e.g. text measuring 30 gives
				// 80.
				CellWidth = (int)Telbevex.WpfInterop.Helpers.MeasureString(dr.vString(), new System.Windows.Media.Typeface("Arial"),12).Width + 50;
				if (CellWidth < 40) CellWidth = 40;
			}
			else CellWidth = 100;
		}

    #endregion
  }
}
