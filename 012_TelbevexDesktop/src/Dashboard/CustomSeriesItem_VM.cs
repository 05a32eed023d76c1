using System.Windows.Media;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;

namespace Telbevex.Desktop.Dashboard
{
    /// <summary>
    /// This is a simple ViewModel that represents a single series in the legend. It contains the necessary properties to be displayed in the legend item template, such as Title, Stroke, and Fill. It also has an OriginalSeries property that can hold the actual ISeries object it represents.
    /// </summary>
    public class CustomSeriesItem_VM
	{
		public string Title { get; set; }
		public string Title2 { get; set; }
		public string Title3 { get; set; }
		public Brush Stroke { get; set; } // Could be used to show the color of the series in the legend
		public Brush Fill { get; set; } // Could be used to show the fill color of the series in the legend
		public ISeries OriginalSeries { get; set; } // Optional: If you need to manipulate the original ISeries later
		
		/// <summary>
		/// A null series, or one without a name, gets black and white brushes and no titles.
		/// </summary>
		public CustomSeriesItem_VM(ISeries original)
		{
			if (original == null || original.Name == null)
			{
				Stroke = Brushes.Black;
				Fill = Brushes.White;
				return;
			}
			Stroke = Brushes.Gray; // Default Stroke so it looks like it has a border
			
            // Only solid paints on double pie or int stacked row series carry their colour over.
            // Every other case falls back to light blue.
            if (original is PieSeries<double> pie && pie.Fill != null)
			{
                var fillP = pie.Fill as SolidColorPaint;
                if (fillP != null)
				{
					var c = fillP.Color;
					// Skia colour channels are copied one to one, alpha included, so "#80FF0000"
					// stays half-transparent red.
					Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue));
				}
				else
				{
					Fill = Brushes.LightBlue;
                }
			}
			else if (original is StackedRowSeries<int> stackedRow && stackedRow.Fill != null)
			{
				var fillP = stackedRow.Fill as SolidColorPaint;
				if (fillP != null)
				{
					var c = fillP.Color;
					Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue));
				}
				else
				{
					Fill = Brushes.LightBlue;
                }
			}
			else
			{
				Fill = Brushes.LightBlue;
			}

			// The name is split on '|' into up to three titles, so "Open|12|x" gives Title "Open",
			// Title2 "12" and Title3 "x". Any later segments are dropped.
			var splitString = original.Name?.Split('|');
            if (splitString != null && splitString.Length > 0)
			{
				Title = splitString[0];
			}
			if (splitString != null && splitString.Length > 1)
			{
				Title2 = splitString[1];
			}
			if (splitString != null && splitString.Length > 2)
			{
				Title3 = splitString[2];
            }
		}
	}
}
