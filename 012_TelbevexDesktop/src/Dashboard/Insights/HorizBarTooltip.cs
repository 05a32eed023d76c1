/*
 * Custom LiveCharts tooltip for horizontal bar charts. Show takes the points under the cursor and
 * resolves a category label. It then sums the values and builds one item per non-zero series with
 * its share and fill color. These go into a view model that is the control's own DataContext.
 * Finally the control measures itself and places itself on a canvas, and Hide only collapses it.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.Desktop.Dashboard.Insights {

	/// <summary>
	/// Raises PropertyChanged on every set, even when the value is unchanged, so bindings refresh
	/// each time Show assigns new data.
	/// </summary>
	public class HorizBarTooltipViewModel : INotifyPropertyChanged {
		private string _categoryLabel = string.Empty;
		private List<TooltipItem> _points = new List<TooltipItem>();

		public string CategoryLabel {
			get => _categoryLabel;
			set {
				_categoryLabel = value;
				OnPropertyChanged(nameof(CategoryLabel));
			}
		}

		public List<TooltipItem> Points {
			get => _points;
			set {
				_points = value;
				OnPropertyChanged(nameof(Points));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class TooltipItem {
		public string SeriesName { get; set; } = string.Empty;
		public int Value { get; set; }
		public double Percentage { get; set; }
		public System.Windows.Media.Brush Color { get; set; } = System.Windows.Media.Brushes.Gray;
	}

	/// <summary>
	/// Custom tooltip for horizontal bar charts that shows total and percentage.
	/// </summary>
	public partial class HorizBarTooltip : UserControl, IChartTooltip {
		
		private HorizBarTooltipViewModel _viewModel;

		public HorizBarTooltip() {
			InitializeComponent();
			_viewModel = new HorizBarTooltipViewModel();
			DataContext = _viewModel;
			// Stays hidden until the first Show with points.
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Shows the tooltip at the specified point location.
		/// </summary>
		public void Show(IEnumerable<ChartPoint> foundPoints, Chart chart) {

			var points = foundPoints.ToArray();
			if (!points.Any()) {
				Visibility = Visibility.Collapsed;
				return;
			}

			var firstPoint = points[0];

				// The category falls back in order. It first tries the HorizBar_VM label at the
				// truncated secondary coordinate, so 2.7 reads Labels[2]. Next comes the first Y
				// axis labeler with the raw value, and otherwise "Unknown".
				string category = "Unknown";
				if (chart is CartesianChartEngine cartesianChart) {
					var yAxis = cartesianChart.YAxes.FirstOrDefault();
					// It IS a horizontal chart, so we must pull the Y value and truncate it
					var indexValue = firstPoint.Coordinate.SecondaryValue;
					int indexInt = (int)indexValue;
					bool labelFound = false;

					// Try to get the label from the ViewModel's Labels array
					if (chart.View is FrameworkElement chartElement && chartElement.DataContext is HorizBar_VM vmLabels) {
						if (indexInt >= 0 && indexInt < vmLabels.Labels.Count) {
							category = vmLabels.Labels[indexInt];
							labelFound = true;
						}
					}

					// Fall back to the axis Labeler if available
					if (!labelFound && yAxis != null && yAxis.Labeler != null) {
						category = yAxis.Labeler(indexValue);
					}
				}

			_viewModel.CategoryLabel = category;

			// Calculate total for all points at this coordinate
			double total = points.Sum(p => p.Coordinate.PrimaryValue);

			// Build tooltip items, skipping zero values
			var items = new List<TooltipItem>();
			foreach (var point in points.OrderByDescending(p => p.Coordinate.PrimaryValue)) {
				// Values are truncated toward zero, so 0.6 becomes 0 and is skipped. With values
				// 30 and 10 the total is 40, and the items show 75% and 25%, largest first.
				int valueInt = unchecked((int)point.Coordinate.PrimaryValue);
				if (valueInt == 0)
					continue;

				string seriesName = point.Context.Series.Name ?? "Unknown";
				double percentage = total > 0 ? (valueInt / total) * 100 : 0;

				var forcedColor = GetSeriesColor(point);
				items.Add(new TooltipItem {
					SeriesName = seriesName,
					Value = valueInt,
					Percentage = percentage,
					Color = forcedColor
				});
			}
			_viewModel.Points = items;

			// Position tooltip near cursor above chart
			UpdateLayout();
			// The layout is updated and the control measured with unlimited space, so its desired
			// size reflects the new items before LiveCharts picks the location.
			var size = this.Measure(chart);
			var location = foundPoints.GetTooltipLocation(size, chart);

			Canvas.SetLeft(this, location.X);
			Canvas.SetTop(this, location.Y);
			Visibility = Visibility.Visible;
		}

		public void Hide(Chart chart) {
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Measures with infinite constraints and returns the desired size as a LiveCharts size;
		/// the chart argument is not used.
		/// </summary>
		private LiveChartsCore.Drawing.LvcSize Measure(Chart chart) {
			Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			return new LiveChartsCore.Drawing.LvcSize((float)DesiredSize.Width, (float)DesiredSize.Height);
		}

		/// <summary>
		/// Only a solid color fill is converted, keeping its alpha. Any other paint, a series
		/// without a fill, or an exception yields gray.
		/// </summary>
		private System.Windows.Media.Brush GetSeriesColor(ChartPoint point) {
			try {
				// We pull the raw fill color straight from the series data!
				if (point.Context.Series is IStrokedAndFilled strokedSeries) {
					if (strokedSeries.Fill is LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint solidPaint) {
						var sKColor = solidPaint.Color;
						return new System.Windows.Media.SolidColorBrush(
							System.Windows.Media.Color.FromArgb(sKColor.Alpha, sKColor.Red, sKColor.Green, sKColor.Blue));
					}
				}
			} catch { }
			return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
		}
	}
}
