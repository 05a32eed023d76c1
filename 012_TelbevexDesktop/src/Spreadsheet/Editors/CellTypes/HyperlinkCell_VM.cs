/*
 * Shows a record value as a clickable link that can switch into an editable text mode. Clicking
 * hands the value to the operating system and reports success or failure through a notification.
 * One constructor serves the normal grid and starts in edit mode when the value is empty. The
 * other builds a read-only cell from a bare string for the validation grid. The link menu appears
 * only on editable cells outside presentation mode.
 */
using Telbevex.Base.Objects;
using System;
using System.Windows.Media;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using static Telbevex.Base.Objects.DataAtt;
using Telbevex.WpfInterop.PrismEventAggregator;
using Prism.Events;
using Telbevex.Desktop.AppWorkflows;
using System.Windows.Input;

namespace Telbevex.Desktop.Spreadsheet.Editors.CellTypes
{
  public class HyperlinkCell_VM : DataRec_VM
  {
    #region private vars

    private string _DisplayText;

    private bool _IsEditMode;

    private ICommand? _LinkClickCommand;

    private ICommand? _ToggleClickCommand;

    #endregion

    #region public properties

    public string DisplayText
    {
      get => _DisplayText;

      set
      {
        _DisplayText = value;
        RaisePropertyChanged(nameof(DisplayText));
      }
    }

    public bool IsEditMode
    {
      get => _IsEditMode;

      set
      {
        _IsEditMode = value;
        RaisePropertyChanged(nameof(IsEditMode));
      }
    }

    /// <summary>
    /// This value is computed, so SetIsPresentation raises its change notice after editability
    /// changes.
    /// </summary>
    public bool CanSeeLinkMenu
    {
      get
      {
        return isEditable && IsPresentation==false;
      }
    }

    #endregion

    #region ctors

    /// <summary>
    /// standard ctor for in grid column
    /// </summary>
    /// <param name="da"></param>
    /// <param name="dr"></param>
    /// <param name="isEditable"></param>
    /// <param name="col"></param>
    public HyperlinkCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
    {
      this.Col = col;
      // An empty link has nothing to click, so the cell opens ready for typing.
      if (ValueString == null || ValueString == "") IsEditMode = true;

      this.DisplayText = ValueString;
    }

    /// <summary>
    /// Used for validation grid
    /// </summary>
    public HyperlinkCell_VM(DataAtt da, string value, int col) : base(da, null, false, col)
    {
      this.Col = col;
      // This replaces the placeholder record the base created from a null dr; only v is set, and
      // ValueString reads it back.
      dr = new DataRec() { v = value }; // Must define v using dr.v and not dr.vString()!
      this.DisplayText = ValueString;
      IsEditMode = false;
    }

		#endregion

		#region BaseClass Implementation

		public override void CalcMyWidthUsingVM()
    {
      // Same rule as text cells: 12pt Arial width plus 10, never under 40.
      CellWidth = (int)Telbevex.WpfInterop.Helpers.MeasureString(this.ValueString, new System.Windows.Media.Typeface("Arial"),12).Width + 10;
      if (CellWidth < 40) CellWidth = 40;
    }

		public override void SetIsPresentation(bool b)
		{
			base.SetIsPresentation(b);

			RaisePropertyChanged(nameof(CanSeeLinkMenu));
		}

		#endregion

		#region Prism Events

		public ICommand LinkClickCommand
		{
			get
			{
				return _LinkClickCommand ??
				(_LinkClickCommand = new CommandHandler(() => LinkClicked(), () => LinkCanExecute));
			}
		}

		public bool LinkCanExecute
		{
			get
			{
				return true;
			}
		}

		public void LinkClicked()
		{
			try
			{
                FileOperations.OpenFileOnWindows(ValueString);

                // Success only means the link was handed off; exceptions from the call above take
                // the error notification instead.
                Display.Notify("Link Opened", $"Link '{ValueString}' sent to operating system.", Display2.Category.Info);
			}
			catch (System.Exception ex)
			{
				Display.Notify("Link Failed", $"Failed to open link '{ValueString}'. {Environment.NewLine}{ex.Message}.", Display2.Category.Error);
			}
		}

		public ICommand ToggleClickCommand
		{
			get
			{
				return _ToggleClickCommand ??
				(_ToggleClickCommand = new CommandHandler(() => ToggleClicked(), () => ToggleCanExecute));
			}
		}

		public bool ToggleCanExecute
		{
			get
			{
				return true;
			}
		}

		public void ToggleClicked()
		{
			IsEditMode = !IsEditMode;
			// Raised so the editor or link text shows the current value after the switch.
			this.RaisePropertyChanged(nameof(ValueString));
		}

		#endregion
	}
}
