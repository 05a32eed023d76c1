using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.Drawing;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieChartTooltip
public partial class PieChartTooltip : System.Windows.Controls.UserControl, IChartTooltip
{
	/// <summary>
	/// The view model is created once per tooltip and reused, so each Show only updates its
	/// properties and the bindings follow.
	/// </summary>
	PieChartTooltipViewModel _viewModel;

	// ******************************************************************** constructor
	public PieChartTooltip()
	{
		InitializeComponent();
		
		// Create and set the view model
		_viewModel = new PieChartTooltipViewModel();
		// The XAML bindings resolve against this view model, so DataContext has to be set before
		// the first Show.
		DataContext = _viewModel;
		
		// Set the initial visibility to collapsed
		Visibility = Visibility.Collapsed;
	}

	// ******************************************************************** Show
	public void Show(IEnumerable<ChartPoint> foundPoints, Chart chart)
	{
		var points = foundPoints.ToArray();
		
		// An empty hover result hides the tooltip rather than keeping the previous segment's
		// values on screen.
		if (!points.Any())
		{
			Visibility = Visibility.Collapsed;
			return;
		}
		
		// Only the first found point is shown. On a pie chart each hovered slice is one point of
		// one series.
		var point = points[0];
		
		// Get the series name
		string seriesName = point.Context.Series.Name ?? "Unknown";
		
		// Get the count
		int count = (int)point.Coordinate.PrimaryValue;
		
		// Get the color from the series
		Brush seriesColor = GetSeriesColor(point);
		
		// Calculate the percentage of this segment within the entire pie chart
		double totalSum = 0;
		
		// Attempt to get the total value across all series in the pie chart
		if (chart is PieChartEngine pieChart)
		{
			// Try to sum values from all series in the pie chart
			foreach (var s in pieChart.Series)
			{
				if (s != null && s.Values != null)
				{
					// Try to get the values sum
					if (s.Values is IEnumerable<double> doubleValues)
					{
						// Typed sequences of double or int are summed directly. Any other value
						// type falls through to the per-item loop below.
						totalSum += doubleValues.Sum();
					}
					else if (s.Values is IEnumerable<int> intValues)
					{
						totalSum += intValues.Sum();
					}
					else
					{
						// In case of another type, try to iterate through the values
						foreach (var obj in s.Values)
						{
							// Items that are neither double nor int are skipped, so they add
							// nothing to the total and the percentages are taken over the rest.
							if (obj is double dVal)
							{
								totalSum += dVal;
							}
							else if (obj is int iVal)
							{
								totalSum += iVal;
							}
						}
					}
				}
			}
		}
		
		// Calculate the percentage (avoid division by zero)
		double percentage = totalSum > 0 ? (count / totalSum * 100) : 0;
		
		// Set the view model properties
		_viewModel.SeriesName = seriesName;
		// The count is truncated to int, so a primary value of 2.9 shows as 2.
		_viewModel.Count = count;
		_viewModel.Percentage = percentage;
		_viewModel.SeriesColor = seriesColor;
		// The total is truncated after summing. For example, 1.5 + 2.5 gives 4 and is shown as 4.
		_viewModel.TotalCount = (int)totalSum;
		
		// Only show the total line when there are multiple series
		_viewModel.ShowTotal = chart.Series.Count() > 1;
		
		// Ensure the layout is updated
		UpdateLayout();
		
		// Get tooltip size
		var size = Measure(chart);
		
		// Calculate the tooltip location
		var location = foundPoints.GetTooltipLocation(size, chart);
		
		// Position the tooltip
		Canvas.SetLeft(this, location.X);
		// The size is measured first so GetTooltipLocation can keep the whole tooltip inside the
		// chart.
		Canvas.SetTop(this, location.Y);
		
		// Make the tooltip visible
		Visibility = Visibility.Visible;
	}

	// ******************************************************************** Hide
	public void Hide(Chart chart)
	{
		// Hide the tooltip
		Visibility = Visibility.Collapsed;
	}

	// ******************************************************************** Measure
	private LvcSize Measure(Chart chart)
	{
		// WPF sizes are doubles, we need to cast them to float since LiveCharts uses floats
		Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
		// The control is measured with infinite space so DesiredSize is its natural size.
		// LiveCharts takes floats, so the doubles are narrowed.
		return new LvcSize((float)DesiredSize.Width, (float)DesiredSize.Height);
	}

	// ******************************************************************** GetSeriesColor
	private Brush GetSeriesColor(ChartPoint point)
	{
		// Any failure while reading the paint falls back to gray, so a fill of a different kind
		// never stops the tooltip from showing.
		try
		{
			// Attempt to get the color directly from the series
			if (point.Context.Series is IStrokedAndFilled series)
			{
				// Try to get color from the fill
				if (series.Fill is LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint paint)
				{
					var color = paint.Color;
					// The SkiaSharp colour channels copy straight into a WPF ARGB colour, alpha
					// included, so a translucent slice gives a translucent swatch.
					return new SolidColorBrush(System.Windows.Media.Color.FromArgb(
						color.Alpha,
						color.Red,
						color.Green,
						color.Blue));
				}
			}
		}
		catch
		{
			// In case of error, ignore
		}
		
		// Default gray color
		return new SolidColorBrush(Colors.Gray);
	}
}
