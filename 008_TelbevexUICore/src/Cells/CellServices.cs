using System;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.Cells
{
	/// <summary>
	/// Cell-layer service locator. Host apps populate these at startup before constructing any cell view-models.
	/// </summary>
	public static class CellServices
	{
		/// <summary>
		/// Host-supplied text-width measurement for grid cell sizing. Default: chars * fontSize * 0.6.
		/// </summary>
		public static Func<string, double, double> MeasureTextWidth { get; set; } =
			(text, fontSize) => (text?.Length ?? 0) * fontSize * 0.6;
		/// <summary>
		/// Null services are tolerated only where callers use ?.; Files and ToolsAE are
		/// dereferenced directly and must be set before cells that use them.
		/// </summary>
		public static IFileCache Files { get; set; }
		public static INotificationService Notifications { get; set; }
		public static IBarcodeRenderer Barcodes { get; set; }
		public static IGeoLocationProvider Geo { get; set; }
		public static IBarcodeScanProvider BarcodeScanner { get; set; }
		public static AeToolset ToolsAE { get; set; }
	}
}
