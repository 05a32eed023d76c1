// Stand-in for LiveChartsCore.SkiaSharpView.WPF (not served here): WPF chart elements that draw through the served LiveCharts SkiaSharp core.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.SkiaSharpView.WPF.Extensions;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// A chart element: the core lays out and paints the chart at the element's size into an image,
    /// which the element shows. Hovering asks the core for the points under the pointer and hands
    /// them to <see cref="Tooltip"/>. The chart is drawn again when its size or a bound source
    /// changes, or when the series collection raises CollectionChanged.
    /// </summary>
    public abstract class ChartElement : FrameworkElement
    {
        InMemorySkiaSharpChart _chart;
        BitmapSource _image;
        bool _dirty = true;

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(ChartElement), new PropertyMetadata(null, OnSourceChanged));

        public IEnumerable<ISeries> Series
        {
            get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>Shown with the points under the pointer, hidden when there are none.</summary>
        public IChartTooltip Tooltip { get; set; }

        /// <summary>A core chart of the given size over the element's current sources.</summary>
        protected abstract InMemorySkiaSharpChart CreateChart(int width, int height);

        protected static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (ChartElement)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= view.SourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += view.SourceCollectionChanged;
            view.Redraw();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

        void Redraw()
        {
            _dirty = true;
            InvalidateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Redraw();
        }

        protected override void OnRender(DrawingContext dc)
        {
            int width = (int)ActualWidth, height = (int)ActualHeight;
            if (width <= 0 || height <= 0)
                return;

            if (_dirty || _image == null)
            {
                _chart = CreateChart(width, height);
                _chart.Background = SKColors.Transparent;
                using SKImage image = _chart.GetImage();
                _image = image.ToBitmapSource();
                _dirty = false;
            }
            dc.DrawImage(_image, new Rect(0, 0, width, height));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Tooltip == null || _chart == null)
                return;

            Point p = e.GetPosition(this);
            var points = ((IChartView)_chart).GetPointsAt(new LiveChartsCore.Drawing.LvcPointD(p.X, p.Y), FindingStrategy.Automatic, FindPointFor.HoverEvent).ToList();
            if (points.Count > 0)
                Tooltip.Show(points, _chart.CoreChart);
            else
                Tooltip.Hide(_chart.CoreChart);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (Tooltip != null && _chart != null)
                Tooltip.Hide(_chart.CoreChart);
        }
    }

    public class CartesianChart : ChartElement
    {
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, OnSourceChanged));

        public IEnumerable<ICartesianAxis> XAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        public IEnumerable<ICartesianAxis> YAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        protected override InMemorySkiaSharpChart CreateChart(int width, int height)
        {
            var chart = new SKCartesianChart
            {
                Width = width,
                Height = height,
                Series = Series ?? [],
                LegendPosition = LegendPosition.Hidden,
            };
            // Unset or empty axes leave the core's default axes in place (the core needs at least one).
            if (XAxes?.Any() == true) chart.XAxes = XAxes;
            if (YAxes?.Any() == true) chart.YAxes = YAxes;
            return chart;
        }
    }

    public class PieChart : ChartElement
    {
        protected override InMemorySkiaSharpChart CreateChart(int width, int height) => new SKPieChart
        {
            Width = width,
            Height = height,
            Series = Series ?? [],
            LegendPosition = LegendPosition.Hidden,
        };
    }
}
