/*
 * Link cell that switches between display and edit modes and hands its value to the host to open.
 * The editable constructor starts in edit mode when the value is empty. The read-only constructor
 * wraps a plain string in a new record. DisplayText is a copy of ValueString refreshed only at
 * construction and on toggle, so text typed in edit mode shows in display mode after the next
 * toggle.
 */
using System;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	public class HyperlinkCell_VM : DataRec_VM
	{
		private string _DisplayText;
		public string DisplayText
		{
			get { return _DisplayText; }
			set
			{
				_DisplayText = value;
				OnPropertyChanged(nameof(DisplayText));
			}
		}

		private bool _IsEditMode;
		public bool IsEditMode
		{
			get { return _IsEditMode; }
			set
			{
				_IsEditMode = value;
				OnPropertyChanged(nameof(IsEditMode));
			}
		}

		/// <summary>
		/// Computed and never stored, so SetIsPresentation raises its change after presentation
		/// flips.
		/// </summary>
		public bool CanSeeLinkMenu { get { return isEditable && !IsPresentation; } }

		public HyperlinkCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
            Col = col;
			// A null or empty link opens in edit mode so there is a field to type into.
			if (ValueString == null || ValueString == "")
				IsEditMode = true;

			DisplayText = ValueString;
		}

		//This version of the constructor builds a read-only link from a plain value.
		public HyperlinkCell_VM(DataAtt da, string value, int col) : base(da, null, false, col)
        {
            Col = col;
            // Replaces any empty record the base constructor made. The cell is not editable, so
            // the base's baseline value plays no part in change checks.
            dr = new DataRec { v = value };
            DisplayText = ValueString;
			IsEditMode = false;
		}

        public override void CalcMyWidthUsingVM()
		{
			// Example with the default measure: a 10-character link gives 10 × 12 × 0.6 = 72, plus
			// 10 = 82. The width never goes below 40.
			CellWidth = (int)CellServices.MeasureTextWidth(ValueString, 12) + 10;
            if (CellWidth < 40)
                CellWidth = 40;
		}

		public override void SetIsPresentation(bool b)
		{
			base.SetIsPresentation(b);
            OnPropertyChanged(nameof(CanSeeLinkMenu));
        }

        private ICommand _LinkClickCommand;
        public ICommand LinkClickCommand => _LinkClickCommand ?? (_LinkClickCommand = new RelayCommand(LinkClicked, () => LinkCanExecute));

        public bool LinkCanExecute => true;

		/// <summary>
		/// Success only means the path was handed to the host. Any exception from the open call is
		/// caught and shown instead.
		/// </summary>
		public void LinkClicked()
		{
			try
			{
				// Opening goes through the host's IFileCache.
				CellServices.Files.OpenPathOnPlatform(ValueString);
                CellServices.Notifications?.Notify("Link Opened", "Link '" + ValueString + "' sent to operating system.", Core.Abstractions.NotificationCategory.Success);
			} catch(Exception ex)
			{
				CellServices.Notifications?.Notify("Link Failed", $"Failed to open link '{ValueString}'. {Environment.NewLine}{ex.Message}.", Core.Abstractions.NotificationCategory.Error);
			}
		}


		private ICommand _ToggleClickCommand;

		public ICommand ToggleClickCommand => _ToggleClickCommand ?? (_ToggleClickCommand = new RelayCommand(ToggleClicked, () => ToggleCanExecute));

		public bool ToggleCanExecute => true;

		public void ToggleClicked()
		{
			IsEditMode = !IsEditMode;
			// Refreshes the bound texts so the view switching modes shows the current value.
			OnPropertyChanged(nameof(ValueString));
			DisplayText = ValueString;
		}

	}
}
