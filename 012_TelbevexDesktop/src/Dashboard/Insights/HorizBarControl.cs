using System.Windows;
using System.Windows.Controls;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore;
using LiveChartsCore.Measure;
using SkiaSharp;

namespace Telbevex.Desktop.Dashboard.Insights {
	public partial class HorizBarControl : UserControl {
		private HorizBarTooltip _customTooltip;

		public HorizBarControl() {
			InitializeComponent();

			DataContextChanged += HorizBarControl_DataContextChanged;
			Loaded += HorizBarControl_Loaded;
		}

		private void HorizBarControl_Loaded(object sender, RoutedEventArgs e) {
			// The tooltip is installed once: on Loaded if the DataContext is already set,
			// otherwise on the first DataContextChanged after loading.
			if (DataContext is HorizBar_VM viewModel && _customTooltip == null) {
				SetupCustomTooltip(viewModel);
			}
		}

		private void HorizBarControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue is HorizBar_VM viewModel && IsLoaded) {
				SetupCustomTooltip(viewModel);
			}
		}

		private void SetupCustomTooltip(HorizBar_VM viewModel) {
			// After the first tooltip is installed, later view models do not replace it.
			if (_customTooltip == null) {
				// Extract the custom tooltip from the VM's tooltip property
				_customTooltip = viewModel.Tooltip as HorizBarTooltip;
				if (_customTooltip != null) {
					// Add tooltip to the canvas
					tooltipCanvas.Children.Clear();
					tooltipCanvas.Children.Add(_customTooltip);
					
					// Assign tooltip to the chart
					bar.Tooltip = _customTooltip;
				}
			}
		}

		/// <summary>
		/// Saves the chart as a PNG file using LiveCharts SKCharts off-screen rendering.
		/// </summary>
		public void SaveToPng(string fileName) {
			SaveToPng(fileName, 1000, 400);
		}

		public void SaveToPng(string fileName, int defaultWidth, int defaultHeight) {
			var viewModel = DataContext as HorizBar_VM;
			// No file is written when there is no series data.
			if (viewModel == null || viewModel.HorizBarSeriesCollection == null || viewModel.HorizBarSeriesCollection.Count == 0) {
				return;
			}

			// Use current control size or defaults
			int width = bar.ActualWidth > 0 ? (int)bar.ActualWidth : defaultWidth;
			// Before layout, ActualWidth and ActualHeight are 0, so the defaults are used instead
			// (1000x400 from the single-argument overload).
			int height = bar.ActualHeight > 0 ? (int)bar.ActualHeight : defaultHeight;

			var snap = new SKCartesianChart {
				Width = width,
				Height = height,
				Series = viewModel.HorizBarSeriesCollection,
				XAxes = viewModel.XAxes,
				YAxes = viewModel.YAxes,
				LegendPosition = LegendPosition.Hidden
			};

			using (var chartImg = snap.GetImage()) {
				// Create surface with extra padding for safety
				int padding = 20;
				// With padding 20, a 1000x400 chart gives a 1020x420 surface with the chart drawn
				// at (10, 10).
				int surfaceWidth = width + padding;
				int surfaceHeight = height + padding;
				var info = new SKImageInfo(surfaceWidth, surfaceHeight);
				using (var surface = SKSurface.Create(info)) {
					var c = surface.Canvas;
					// use default white background
					c.Clear(SKColors.White);

					// draw chart slightly offset to ensure full rendering
					c.DrawImage(chartImg, padding / 2f, padding / 2f);

					using (var img = surface.Snapshot())
					using (var data = img.Encode(SKEncodedImageFormat.Png, 100)) {
						// An IOException leaves the file unwritten and is passed on to the caller.
						using var stream = System.IO.File.Create(fileName);
						data.SaveTo(stream);
					}
				}
			}
		}


	}
}
