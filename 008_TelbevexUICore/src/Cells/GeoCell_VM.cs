/*
 * Location cell that fills its value with a formatted position fix from the host geo provider, or
 * clears it. Capture runs only when a provider is bound, the cell is editable and no capture is
 * running. IsCapturing is raised by hand because its setter does not notify.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	public class GeoCell_VM : DataRec_VM
	{
		public bool CanCapture => CellServices.Geo != null && isEditable;

		private bool _IsCapturing;
		public bool IsCapturing
		{
			get => _IsCapturing;
			private set => _IsCapturing = value;
		}

		public ICommand CaptureCommand { get; }
		public ICommand ClearCommand { get; }

		public GeoCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
			CaptureCommand = new AsyncRelayCommand(CaptureAsync);
			ClearCommand = new RelayCommand(() =>
			{
				// Clearing stores an empty string rather than null.
				this.dr.v = String.Empty;
				RaiseValueChanged();
			});
		}

		private async Task CaptureAsync()
		{
			var geo = CellServices.Geo;
			// The IsCapturing check stops repeated taps from starting overlapping captures.
			if (geo == null || !isEditable || IsCapturing) return;
			IsCapturing = true;
			OnPropertyChanged(nameof(IsCapturing));
			try
			{
				var formatted = await geo.GetCurrentFixFormattedAsync();
				// A null fix leaves the existing value in place.
				if (formatted != null)
				{
					dr.v = formatted;
					RaiseValueChanged();
				}
			}
			finally
			{
				// Reset in finally so a throwing provider does not leave the cell stuck as
				// capturing.
				IsCapturing = false;
				OnPropertyChanged(nameof(IsCapturing));
			}
		}

		public override void CalcMyWidthUsingVM()
		{
			CellWidth = 220;
		}
	}
}
