using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.Dashboard.Insights.PieChart
{
    public abstract class PieBase_VM : Telbevex.WpfInterop.Base_VM
    {
        private int _ActivityCount;
        public int ActivityCount
        {
            get { return _ActivityCount; }
            set
            {
                _ActivityCount = value;
                RaisePropertyChanged("ActivityCount");
            }
        }

        private bool _hasItems;
        public bool HasItems
        {
            get { return _hasItems; }
            set { _hasItems = value; RaisePropertyChanged("HasItems"); }
        }

        private ObservableCollection<ISeries> _PieSeriesCollection;
        public ObservableCollection<ISeries> PieSeriesCollection
        {
            get { return _PieSeriesCollection; }
            set
            {
                _PieSeriesCollection = value;
                RaisePropertyChanged("PieSeriesCollection");
            }
        }

        public List<PieItemBase_VM> Items { get; private set; }

        public IChartTooltip Tooltip { get; set; }

        public LegendPosition LegendPosition { get; set; } = LegendPosition.Bottom;

        /// <summary>
        /// Implementations add one item per slice to Items and return the total activity count used
        /// as the percentage base.
        /// </summary>
        protected abstract int Refresh_LoadItems();

        public PieBase_VM()
        {
            this.HasItems = false; //defaul, could have nothing. it will be set to true in cla()
            PieSeriesCollection = new ObservableCollection<ISeries>();
            this.Items = new List<PieItemBase_VM>();
            this.Items.Add(new PieItem_ByLoading_VM());

            this.Tooltip = new PieChartTooltip();
            
            
        }

        public async Task Refresh()
        {
            // cla touches ObservableCollections bound to the chart, so it runs on the UI
            // dispatcher.
            await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(cla));
            RaisePropertyChanged("PieSeriesCollection");
        }

        private void cla()
        {
            try
            {
                if (Items != null && Items.Count > 0)
                    Items.Clear();
                if (PieSeriesCollection != null && PieSeriesCollection.Count > 0)
                    PieSeriesCollection.Clear();
            }
            catch(System.Exception ex)
            {
                // Errors while clearing are ignored, and loading continues with whatever is left
                // in the collections.
                ;
            }

            // this call To the abstract is implemented by the subclass.
            // That implementation calls an Add() function on the Items collection for each pie slice.
            
            this.ActivityCount = Refresh_LoadItems();
            this.HasItems = this.Items.Count > 0;

            if (Items.Count == 0)
                return;

            // calculate percentValue before moving on
            foreach (var item in Items)
            {
                // Items with zero activities keep their earlier accuratePercentValue; only
                // positive counts are recomputed.
                if (item.activityCount > 0)
                    item.accuratePercentValue = ((double)item.activityCount / (double)this.ActivityCount) * 100.0;
            }

            // Use largest remainder method for percentages that sum to 100%
            var percentages = Telbevex.Base.Business.LargestRemainder.Percentages(Items.Select(x => (double)x.activityCount).ToList());
            int roundedTotal = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].roundedPercentValue = percentages[i];
                Items[i].roundDifference = (Items[i].accuratePercentValue - Items[i].roundedPercentValue);
                roundedTotal += percentages[i];
            }

            // Guard against division by zero - this should never happen if all categories are unknown
            if (roundedTotal == 0)
            {
                this.HasItems = false;
                return;
            }

            // create a PieSeries for each PieItem, iterate and make a LIVE pie slice object.
            
            int legendItems = 0;
            foreach (var item in Items)
            {
                // For display: round 0% with activities up to 1% (but not more than 1%)
                // Other 0% values should remain 0%
                string percentText = item.activityCount > 0 && item.roundedPercentValue == 0
                    ? "<1%" 
                    : $"{item.roundedPercentValue}%";
                
                var serie = new LiveChartsCore.SkiaSharpView.PieSeries<double>
                {
                    Values = new ObservableCollection<double> { item.activityCount },
                    Name = $"{item.title} | {item.activityCount} | {percentText} ",
                    Fill = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(new SkiaSharp.SKColor(item.colorR, item.colorG, item.colorB)) { },
                    // No individual labels in SeriesCollection - only legend shows them
                    DataLabelsSize = 0,
                    Tag = item,  // Attach the full PieItemBase_VM for access to date ranges
                    Pushout = 0 ,
                     HoverPushout = 0          

                };
                
                PieSeriesCollection.Add(serie);
                legendItems++;
            }

        }
    }
}
