/*
 * Wraps an attribute (da) and its record (dr) as one editable grid cell. It exposes the value as a
 * boolean or a string, sizes the cell by data type, and reports edits as an attribute-id/string
 * pair. The isEditable setter records the baseline that get_isChanged compares against. Turning a
 * cell read-only also converts a Date record into a short-date String in place. Presentation mode
 * forces the cell read-only and restores the previous editability afterwards. A right-click
 * publishes the cell's position and ids through the event aggregator.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.PrismEventAggregator;
using CustomChromeLibrary;
using Prism.Events;
using System.Windows.Media;
using Telbevex.Base;
using Prism.Mvvm;
using static Telbevex.Base.Objects.DataAtt;
using System.Windows.Input;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class DataRec_VM : Cell_VM
  {
    #region protected constates/vars

    /// <summary>
    /// This is used as the minimum width of a cell in an ED grid.
    /// </summary>
    protected const int MinCellWidth = 40;

    /// <summary>
    /// The baseline value; get_isChanged compares it with dr.v by reference, since both are object.
    /// </summary>
    protected object? _originalValue;

    #endregion

    #region private vars

    private bool _isEditable;

    /// <summary>
    /// Holds the editability in force before presentation mode made the cell read-only.
    /// </summary>
    private bool _wasEditableBeforePublish;

    #endregion

    #region public properties

    public DataAtt da { get; set; }

    public DataRec? dr { get; set; }

    public bool isEditable
    {
      get => _isEditable;

      set
      {
        _isEditable = value;
        if (dr != null)
        {
          // Each assignment resets the baseline, so earlier edits stop counting as changes.
          _originalValue = dr.v;
          if (_isEditable == false)
          {
            if (dr.dt == DataTypes.Date)
            {
              DateTime? dt = dr.vDate();
              if (dt != null)
              {
                // For example, a date becomes its current-culture short-date text. Because dt is
                // then String, GetDataChange takes its string branch.
                dr.v = ((DateTime)dt).ToShortDateString(); // Convert a date (with a default dotnet date) into string
              }
              else
              {
                dr.v = null;
              }
              dr.dt = DataTypes.String;
            }
          }
        }
      }
    }

    public bool IsPresentation { get; private set; }

    public bool? ValueBoolean
    {
      get
      {
        return dr.vBoolean();
      }
      set
      {
        dr.v = value;
      }
    }

    /// <summary>
    /// Makes sense for strings and enums
    /// </summary>
    public string ValueString
    {
      get
      {
        return dr.vString();
      }
      set
      {
        dr.v = value;
      }
    }

    public bool WasEditableBeforePublish
    {
      get { return _wasEditableBeforePublish; }
      set { _wasEditableBeforePublish = value; }
    }

    public IEventAggregator ea { get; set; }

    public int Row { get; set; }

    #endregion

    #region ctors

    public DataRec_VM() { }

    /// <summary>
    /// isEditable is assigned before the placeholder record exists, so with a null dr no baseline
    /// is taken and no date conversion happens.
    /// </summary>
    public DataRec_VM(DataAtt da, DataRec dr, bool isEditable, int col)
    {
      this.da = da;
      this.dr = dr;
      this.isEditable = isEditable;
      this.Col = col;

      if (dr == null && da != null)
      {
        // Placeholder record built from the attribute id and type, with an empty value.
        this.dr = new(da.id, 0, da.C, "");
      }
      else if (da != null)
			{
				// Store the original value.
				_originalValue = dr.v;
			}
		}

    #endregion

    #region BaseClass Implementation

    public override void CalcMyWidthUsingVM()
    {
      switch (da.C)
      {
        case DataTypes.String:
        case DataTypes.Email:
        case DataTypes.Path:
        case DataTypes.Link:
        case DataTypes.StringArray:
        case DataTypes.Barcode:

          // Text widths are measured in 12pt Arial plus 10 of padding; a measured width of 25
          // gives 35, which the floor below raises to 40.
          CellWidth = (int)Telbevex.WpfInterop.Helpers.MeasureString(dr.vString(), new System.Windows.Media.Typeface("Arial"),12).Width + 10;
          break;

        case DataTypes.Boolean:
          CellWidth = 60;
          break;

        default:
          CellWidth = 90;
          break;
      }
      if (CellWidth < MinCellWidth) CellWidth = MinCellWidth;
    }

    #endregion

    #region public methods

    public Base.CompositeObjects.Tuples.Tuple2_IntString GetDataChange()
    {
      // Dates go out as tick counts in text; a null or unreadable date gives an empty string.
      if (dr.dt == DataTypes.Date)
      {
        // see #TICKET-5604
        if (dr.v == null)
        {
          return new Base.CompositeObjects.Tuples.Tuple2_IntString(da.id, "");
        }
        else
        {
          DateTime? dt = dr.vDate();
          if (dt == null)
          {
            return new Base.CompositeObjects.Tuples.Tuple2_IntString(da.id, "");
          }
          else
          {
            return new Base.CompositeObjects.Tuples.Tuple2_IntString(da.id, ((DateTime)dt).Ticks.ToString());
          }
        }
      }
      else return new Base.CompositeObjects.Tuples.Tuple2_IntString(da.id, dr.vString());
    }

    public bool get_isChanged()
    {
      var isModified = false;

      // Read-only cells never report a change.
      if (isEditable && _originalValue != dr.v) isModified = true;

      return isModified;
    }

    public virtual void RaiseValueChanged()
    {
      base.RaisePropertyChanged(nameof(ValueBoolean));
      base.RaisePropertyChanged(nameof(ValueString));
    }

    /// <summary>
    /// Calling this with true twice stores false the second time, so a later false leaves the cell
    /// read-only.
    /// </summary>
    public virtual void SetIsPresentation(bool b)
    {
      IsPresentation = b;
      if (b)
      {
        WasEditableBeforePublish = isEditable;
        this.isEditable = false;
      }
      else
      {
        this.isEditable = WasEditableBeforePublish;
      }
    }

		#endregion

		#region Prism Events

    private ICommand _RightClickCommand;

		public ICommand RightClickCommand
		{
			get
			{
				// Created on first access and reused.
				return _RightClickCommand ??
				(_RightClickCommand = new CommandHandler(() => RightClickClicked(), () => CanExecute));
			}
		}

		public bool CanExecute
		{
			get
			{
				return true;
			}
		}

		public async void RightClickClicked()
		{
			// Now that we have a DataRec, tell SpreadSheetControl to use the current MU (MU = ActrualID) in the btnAddToWatchList.command, and NOT Project.MU.
			ea.GetEvent<GridCellRightClickedEvent>().Publish(new Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt(Row, Col, da.id, dr.idD));
		}

		#endregion
	}
}
