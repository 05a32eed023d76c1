/*
 * Pick-list cell that shows the record's string value and offers choices when editable.
 * Construction seeds the list through DataRowRules.SeedPicklist from the current value, adding
 * only items not already present. When seeding supplies a value, it replaces the record value and
 * becomes the unsaved baseline.
 */
using System.Collections.Generic;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.UI.Core.Cells
{
	public class PicklistCell_VM : DataRec_VM
	{
		public string Caption1 { get; set; }
		public string Caption2 { get; set; }
		public string Caption3 { get; set; }

		private List<string> _PicklistItems;
		public List<string> PicklistItems { get { return _PicklistItems; } }

		public string ValueString
		{
			// Hides the base property: reads an empty string for non-picklist attributes, while
			// writes go to the base.
			get { return (dr != null && da.C == DataAtt.DataTypes.PickList) ? dr.vString() : ""; }
			set { base.ValueString = value; }
		}

		public PicklistCell_VM(DataAtt da, DataRec dr, bool isEditable, int col, List<string> pickListItems) : base(da, dr, isEditable, col)
		{
			if (dr != null)
				_originalValue = dr.v;
			if (isEditable)
			{
				// Only editable cells keep the list, so read-only cells stay null and receive no
				// seeded items. The caller's list is kept by reference, so items added below
				// appear in it too.
				if (pickListItems != null)
					_PicklistItems = pickListItems;
			}

			if (da.C == DataAtt.DataTypes.PickList && dr != null)
			{
				var seeded = DataRowRules.SeedPicklist(da, dr.vString());
				if (_PicklistItems != null)
					foreach (var item in seeded.Items)
						if (!_PicklistItems.Contains(item))
							_PicklistItems.Add(item);
				if (seeded.Seeded)
				{
					// The row must hold something a save can send.
					this.dr.v = seeded.Value;
					// Resetting the baseline keeps the seeded value from counting as an unsaved
					// change.
					_originalValue = this.dr.v;
				}
			}
		}

		public override void CalcMyWidthUsingVM()
		{
			if (dr != null && dr.vString().Length > 0)
			{
				// For example, 5 characters under the default measure give 36, plus 50 = 86. An
				// empty value takes 100.
				CellWidth = (int)CellServices.MeasureTextWidth(dr.vString(), 12) + 50;
				if (CellWidth < 40)
				{
					CellWidth = 40;
				}
			} else
			{
				CellWidth = 100;
			}

		}
	}
}
