using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;

namespace Telbevex.Desktop.Dashboard
{
	/// <summary>
	/// Interaction logic for CustomLegend.xaml
	/// </summary>
	public partial class CustomLegend : UserControl, INotifyPropertyChanged
	{
		private string _BottomCaption;
		private ObservableCollection<CustomSeriesItem_VM> _myCustomSeries;
		
		public CustomLegend()
		{
			InitializeComponent();
			DataContext = this; // Set the DataContext so that the custom series property is bindable
			// After load, the DataContext is cleared and set back only when items exist, which
			// makes every binding in the legend evaluate again against the same object.
			Loaded += (s, e) => // Force a refresh of the legend items when the control is loaded to ensure that the item templates are applied correctly
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
				{
					if (_myCustomSeries != null && _myCustomSeries.Count > 0)
					{
						var temp = DataContext;
						DataContext = null;
						DataContext = temp;
					}
				}));
			};
		}
		/// <summary>
		/// The bottom caption that appears at the bottom of the legend, for example to show the total count of items in the chart series
		/// </summary>
		public string BottomCaption
		{
			get => _BottomCaption;
			set
			{
				_BottomCaption = value;
				OnPropertyChanged(nameof(BottomCaption));
			}
		}
		/// <summary>
		/// The custom series that will be displayed in the legend, this is a collection of CustomSeriesItem_VM which contains the necessary properties to be displayed in the legend item template
		/// </summary>
		public ObservableCollection<CustomSeriesItem_VM> MyCustomSeries
		{
			get => _myCustomSeries;
			set
			{
				_myCustomSeries = value;
				OnPropertyChanged(nameof(MyCustomSeries));
			}
		}

		/// <summary>
		/// This is used just to be a convenient way to set the legend from as a user controls.
		/// </summary>
		public IEnumerable<ISeries> Series
        {
            get => _series;
            // Replacing the series rebuilds the legend items and the bottom caption from scratch;
            // null clears the items but leaves the previous caption in place.
            set
            {
				_series = value;
				OnPropertyChanged(nameof(Series));
				if (_series == null)
				{
					if (_myCustomSeries != null)
					{
						_myCustomSeries.Clear();
					}
					return;
				}
				
				int total = 0;
                // The collection is created on first use, and later calls refill that same
                // instance, so the binding to MyCustomSeries is raised only once.
                if (_myCustomSeries == null)
                {
                    _myCustomSeries = new ObservableCollection<CustomSeriesItem_VM>();
					OnPropertyChanged(nameof(MyCustomSeries));
                }
                else
                {
					_myCustomSeries.Clear();
                }
				
				foreach (ISeries item in _series)
                {
                    CustomSeriesItem_VM myCustomSeriesItem = new CustomSeriesItem_VM(item);
					// Sum the total count of items in the series in the bottom caption if applicable
					int val = 0;
                    // A numeric second name segment wins, so " 12 " adds 12. Otherwise only an int
                    // stacked row is summed from its values, and that sum becomes its Title2.
                    if (myCustomSeriesItem.Title2 != null && int.TryParse(myCustomSeriesItem.Title2.Trim(), out val))
                    {
                        total += val;
                    }
                    else
                    {
                        if (item is StackedRowSeries<int> casted && casted.Values != null)
                        {
                            // OfType skips null entries, so values 3, null and 4 give 7; an empty
                            // series gives 0.
                            val = casted.Values.OfType<int>().Sum();
                            total += val;
                            myCustomSeriesItem.Title2 = $"{val}";
                        }
                    }
					_myCustomSeries.Add(myCustomSeriesItem);
                }

				// The caption is the grand total, for example "19" for rows of 12 and 7, and it is
				// "0" when no item gives a number.
				BottomCaption = $"{total}";
			}
        }
		private IEnumerable<ISeries> _series;

		/// <summary>
		/// Right clicks on a legend item stop here and go no further up the element tree.
		/// </summary>
		private void LegendItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Skip any base event handling for right clicks on legend items
			if (sender is FrameworkElement fe && fe.DataContext is CustomSeriesItem_VM)
			{
				e.Handled = true; // Swallow the event here.
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
