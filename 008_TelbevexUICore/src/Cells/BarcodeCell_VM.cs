using System;
using System.Threading.Tasks;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	/// <summary>
	/// Editable "Barcode" data cell — string value rendered as a QR image with an
	/// optional scanner trigger.
	/// Image rendering goes through <see cref="Abstractions.IBarcodeRenderer"/>; device
	/// scanning goes through <see cref="Abstractions.IBarcodeScanProvider"/>. Either
	/// service may be null — the cell remains usable
	/// (image falls back to nothing, scanning is unavailable).
	/// </summary>
	public class BarcodeCell_VM : DataRec_VM
	{

		/// <summary>
		/// Plain auto-properties with no change notification; the image fields are set only in the
		/// constructor.
		/// </summary>
		public bool BarcodeImageIsValid { get; set; }
		public string BarcodeImageSource { get; set; }
        public string BarcodeString { get; set; }

        /// <summary>
        /// Builds the QR image once, at construction; a later scan updates BarcodeString but does
        /// not re-render the image.
        /// </summary>
        public BarcodeCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
			ScanCommand = new AsyncRelayCommand(ScanAsync);

            if (dr == null)
			{
				BarcodeImageIsValid = false;
				return;
			}

			BarcodeString = dr.vString();

			if (HasBarcodeValue(BarcodeString))
			{
				// The row's idO and idD form the file key, so each record gets its own image. A
				// null renderer or path leaves the image invalid.
				var path = CellServices.Barcodes?.RenderQrToFile(BarcodeString, $"{dr.idO}_{dr.idD}");
				if (path != null)
				{
					BarcodeImageSource = path;
					BarcodeImageIsValid = true;
				}
				else
				{
					BarcodeImageIsValid = false;
				}
			}
			else
			{
				BarcodeImageIsValid = false;
			}
        }

		/// <summary>
		/// True when the value is not null, empty or whitespace.
		/// </summary>
		public static bool HasBarcodeValue(string value)
		{
			return !String.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// True when a platform scanner is bound and this cell is editable.
		/// </summary>
		public bool CanScan => CellServices.BarcodeScanner != null && isEditable;

		public ICommand ScanCommand { get; }

		private async Task ScanAsync()
		{
			var scanner = CellServices.BarcodeScanner;
			// Checked again here because the scanner service or editability may have changed since
			// CanScan was read.
			if (scanner == null || !isEditable) return;

			var content = await scanner.ScanAsync();
			// An empty or cancelled scan leaves the existing value untouched.
			if (string.IsNullOrEmpty(content)) return;

			dr.v = content;
			BarcodeString = content;
			OnPropertyChanged(nameof(BarcodeString));
			RaiseValueChanged();
		}
	}
}
