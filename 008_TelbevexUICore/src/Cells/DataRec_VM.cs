using System;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.UI.Core.Cells
{
	/// <summary>
	/// Cell bound to one attribute (da) and one record (dr). Tracks the value at load or save in
	/// _originalValue to detect unsaved edits and produces the value sent on save.
	/// </summary>
	public class DataRec_VM : Cell_VM
    {
		public DataAtt da { get; set; }
		public DataRec dr { get; set; }

		private bool _isEditable;
		public bool isEditable
		{
			get { return _isEditable; }
			// Setting editability also resets the baseline to the current value, so toggling
			// presentation never leaves a pending change behind.
			set
			{
				_isEditable = value;
				if (dr != null)
					_originalValue = dr.v;
			}
		}

		public bool IsPresentation { get; private set; } = false;
		public bool? ValueBoolean
		{
			get { return dr.vBoolean(); }
			set { dr.v = value; }
		}

		public string ValueString
		{
			get { return dr.vString(); }
			set
			{
				// MaxLength cap applies when it is set.
				if (MaxLength > 0 && value != null && value.Length > MaxLength)
				{
					dr.v = value.Substring(0, MaxLength);
					OnPropertyChanged(nameof(ValueString));
				}
				else
					dr.v = value;
			}
		}

		public int MaxLength { get; set; }

		protected object _originalValue;
        protected const int MinCellWidth = 40;

		/// <summary>
		/// Restore the cell's baseline to the current value, so already-known values
		/// do not present as unsaved.
		/// </summary>
		public void MarkClean()
		{
			if (dr != null)
				_originalValue = dr.v;
		}

        private bool _wasEditableBeforePublish;
        public bool WasEditableBeforePublish
		{
			get => _wasEditableBeforePublish;
			set => _wasEditableBeforePublish = value;
		}

		public Abstractions.IGridEventSink GridEvents { get; set; }

		public int Row { get; set; }

        private ICommand _RightClickCommand;

		public DataRec_VM()
		{
		}

		public DataRec_VM(DataAtt da, DataRec dr, bool isEditable, int col)
		{
			this.da = da;
			this.dr = dr;
            this.isEditable = isEditable;
            Col = col;

            // A missing record is replaced by an empty one of the attribute's type, so members
            // that use dr do not need null checks.
            if (dr == null && da != null)
            {
                this.dr = new DataRec(da.id, 0, da.C, "");
                _originalValue = this.dr.v;
            }
            else if (da != null)
            {
                _originalValue = dr.v;
            }
        }

        public override void CalcMyWidthUsingVM()
		{
            switch (da.C)
			{
				case DataAtt.DataTypes.TextBlock:
				case DataAtt.DataTypes.String:
				case DataAtt.DataTypes.Currency:
				case DataAtt.DataTypes.Hyperlink:
				case DataAtt.DataTypes.PickList:
					// Text types size to their content plus 10 of padding, e.g. 10 chars at 12pt
					// gives 10*12*0.6+10 = 82 with the default measure; all results are floored at
					// MinCellWidth.
					CellWidth = (int)CellServices.MeasureTextWidth(dr.vString(), 12) + 10;
					break;
				case DataAtt.DataTypes.Boolean:
					CellWidth = 60;
					break;
				default:
					CellWidth = 90;
					break;
			}
			if (CellWidth < MinCellWidth)
				CellWidth = MinCellWidth;
		}

		public Tuple2_IntString GetDataChange()
		{
			return new Tuple2_IntString(da.id, WireValue(dr));
		}

		/// <summary>
		/// The value as it goes over the wire. Date attributes hold a DateTime in the cell
		/// view model but are sent as a decimal-string tick count.
		/// </summary>
		private static string WireValue(DataRec rec)
		{
			if (rec.dt == DataAtt.DataTypes.Date)
			{
				// Empty or unparsable dates are sent as the empty string, not zero.
				if (rec.v == null)
					return "";
				var d = rec.vDate();
				if (d == null)
					return "";
				return Telbevex.Base.Business.ScheduleDerivation.DateAttTicks(d.Value.Date).ToString();
			}
			return rec.vString();
		}

		/// <summary>Wire value as last loaded or saved (the baseline).</summary>
		public string SavedWireValue()
		{
			if (dr == null)
				return "";
			// Rebuilds a record that carries the baseline value so it is converted by the same
			// rules as the current value.
			return WireValue(new DataRec { dt = dr.dt, idA = dr.idA, idD = dr.idD, idO = dr.idO, v = _originalValue });
		}

		/// <summary>Wire value currently in the cell.</summary>
		public string CurrentWireValue()
		{
			return dr == null ? "" : WireValue(dr);
		}

		public bool IsUnsavedChange()
		{
			// Compares wire forms rather than raw objects, so a DateTime and its tick count count
			// as equal. Read-only cells and types that hold no value never report unsaved.
			return isEditable && dr != null && UnsavedFieldRules.HoldsValue(dr.dt) &&
				UnsavedFieldRules.IsUnsaved(dr.dt, SavedWireValue(), CurrentWireValue());
		}

		/// <summary>
		/// Apply a restored draft value. Deliberately does not touch the unsaved baseline so
		/// the cell stays unsaved until the next successful save.
		/// </summary>
		public virtual void ApplyDraftValue(string wireValue)
		{
			if (!isEditable || dr == null)
				return;
			if (dr.dt == DataAtt.DataTypes.Date)
				dr.v = long.TryParse(wireValue, out var ticks) && ticks > 0 ? ticks : (object)null;
			else
				dr.v = wireValue;
			RaiseValueChanged();
		}

		public bool get_isChanged()
		{
			bool changed = false;
			// Reference comparison on object: equal values in separate boxed objects or string
			// instances still count as changed. IsUnsavedChange compares by value.
			if (isEditable && _originalValue != dr.v)
				changed = true;
			return changed;
		}

		public virtual void RaiseValueChanged()
		{
			OnPropertyChanged(nameof(ValueBoolean));
			OnPropertyChanged(nameof(ValueString));
		}

		// Flips the cell to a static presentation: while presenting, the cell is not editable.
		//
		// Derived cells that need extra behaviour when entering or leaving presentation may override this.

		public virtual void SetIsPresentation(bool b)
		{
			IsPresentation = b;
			if (b)
			{
				// Entering presentation, and remember whether we were editable before. When we leave presentation, restore.
				WasEditableBeforePublish = isEditable;
				isEditable = false;
			}
			else
			{
				// Restores the editability saved on entry; leaving presentation without entering
				// it first sets the cell read-only.
				isEditable = WasEditableBeforePublish;
			}
		}

		public ICommand RightClickCommand => _RightClickCommand ?? (_RightClickCommand = new RelayCommand(RightClickClicked, () => CanExecute));
        public bool CanExecute => true;

        public void RightClickClicked()
        {
            // Assumes da is set; the default constructor leaves it null.
            GridEvents?.CellRightClicked(Row, Col, da.id, dr.idD);
        }
    }
}
