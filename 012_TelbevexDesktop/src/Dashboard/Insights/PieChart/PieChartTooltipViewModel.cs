/*
 * Bindable state for the pie chart tooltip, with one property for each value the tooltip displays.
 * Each setter stores its value and raises PropertyChanged with its own property name. It does so
 * even when the value has not changed, so every assignment refreshes the binding.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart;

// ******************************************************************************** PieChartTooltipViewModel
public class PieChartTooltipViewModel : INotifyPropertyChanged
{
	/// <summary>
	/// These defaults give an empty name, zero counts, a gray brush and a hidden total line until
	/// the first values are set.
	/// </summary>
	private string _seriesName = string.Empty;
	private int _count = 0;
	private double _percentage = 0;
	private Brush _seriesColor = Brushes.Gray;
	private int _totalCount = 0;
	private bool _showTotal = false;

	// ******************************************************************** SeriesName
	public string SeriesName
	{
		get => _seriesName;
		set
		{
			_seriesName = value;
			OnPropertyChanged(nameof(SeriesName));
		}
	}

	// ******************************************************************** Count
	public int Count
	{
		get => _count;
		set
		{
			_count = value;
			OnPropertyChanged(nameof(Count));
		}
	}

	// ******************************************************************** Percentage
	public double Percentage
	{
		get => _percentage;
		set
		{
			_percentage = value;
			OnPropertyChanged(nameof(Percentage));
		}
	}

	// ******************************************************************** SeriesColor
	public Brush SeriesColor
	{
		get => _seriesColor;
		set
		{
			_seriesColor = value;
			OnPropertyChanged(nameof(SeriesColor));
		}
	}

	// ******************************************************************** TotalCount
	public int TotalCount
	{
		get => _totalCount;
		set
		{
			_totalCount = value;
			OnPropertyChanged(nameof(TotalCount));
		}
	}

	// ******************************************************************** ShowTotal
	public bool ShowTotal
	{
		get => _showTotal;
		set
		{
			_showTotal = value;
			OnPropertyChanged(nameof(ShowTotal));
		}
	}

	// ******************************************************************** PropertyChanged
	public event PropertyChangedEventHandler? PropertyChanged;

	// ******************************************************************** OnPropertyChanged
	protected void OnPropertyChanged(string propertyName)
	{
		// The null-conditional call does nothing when no handler is attached.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
