using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.SkiaSharpView.WPF;
using SkiaSharp;

namespace Telbevex.Desktop.Dashboard.Insights
{
    /// <summary>
    /// Interaction logic for PieControl.xaml
    /// </summary>
    public partial class PieControl : UserControl
    {
        private PieBase_VM? _currentViewModel;
        private PieChartTooltip? _customTooltip;

        public PieControl()
        {
            InitializeComponent();
            // Subscribing in the constructor means the legend follows the view model even if
            // DataContext is set before the control loads.
            this.DataContextChanged += PieControl_DataContextChanged;
            this.Loaded += PieControl_Loaded;
        }

        private void PieControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Update legend when control is loaded and has data
            UpdateLegendSeries();
            SetupCustomTooltip();
        }

        private void PieControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
// remove the event handler
            if (_currentViewModel != null)
                _currentViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            if (this.DataContext is PieBase_VM viewModel)
            {
                // if de viewModel is a PieBase_VM,  which means this control has been used

                _currentViewModel = viewModel;
                
                viewModel.PropertyChanged += ViewModel_PropertyChanged;

                UpdateLegendSeries();

                // The tooltip is added to the visual canvas only after load; before that,
                // PieControl_Loaded does it.
                if (this.IsLoaded)
                {
                    SetupCustomTooltip();
                }
            }
            else
            {
                _currentViewModel = null;
            }
        }
        private void SetupCustomTooltip()
        {
            // The tooltip is set up only once per control; a later view model does not replace a
            // tooltip that is already attached.
            if (_currentViewModel != null && _customTooltip == null)
            {
                // Use the tooltip from the ViewModel
                _customTooltip = _currentViewModel.Tooltip as PieChartTooltip;
                
                if (_customTooltip != null)
                {
                    // Initialize tooltip canvas
                    tooltipCanvas.Children.Clear();
                    tooltipCanvas.Children.Add(_customTooltip);
                    
                    // Assign tooltip to chart
                    pie.Tooltip = _customTooltip;
                }
            }
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PieBase_VM.PieSeriesCollection) || 
                e.PropertyName == nameof(PieBase_VM.HasItems))
            {
                UpdateLegendSeries();
            }
        }

        private void UpdateLegendSeries()
        {
            if (_currentViewModel?.PieSeriesCollection != null)
            {
                customLegend.Series = _currentViewModel.PieSeriesCollection;
            }
        }

        /// <summary>
        /// Saves the pie chart (without legend) to a PNG file
        /// </summary>
        public void SaveToPng(string fileName)
        {
            SaveToPng(fileName, 600, 600);
        }

        /// <summary>
        /// Saves the pie chart (without legend) to a PNG file with specified dimensions
        /// </summary>
        /// <param name="fileName">Output file path</param>
        /// <param name="defaultWidth">Default width in pixels. Used if control is not yet rendered.</param>
        /// <param name="defaultHeight">Default height in pixels. Used if control is not yet rendered.</param>
        public void SaveToPng(string fileName, int defaultWidth, int defaultHeight)
        {
            // Use _currentViewModel if available, otherwise get from DataContext
            var viewModel = _currentViewModel ?? this.DataContext as PieBase_VM;
            
            // Empty or missing series write no file at all, so callers cannot rely on the file
            // existing afterwards.
            if (viewModel?.PieSeriesCollection == null || viewModel.PieSeriesCollection.Count == 0)
                return;

            // Use actual control dimensions, or fall back to defaults if control is not rendered
            int width = pie.ActualWidth > 0 ? (int)pie.ActualWidth : defaultWidth;
            int height = pie.ActualHeight > 0 ? (int)pie.ActualHeight : defaultHeight;

            // Create SKPieChart for export
            var exportChart = new SKPieChart
            {
                Width = width,
                Height = height,
                Series = viewModel.PieSeriesCollection,
                LegendPosition = LegendPosition.Hidden
            };

            // Get image from InMemorySkiaSharpChart
            using (SKImage image = exportChart.GetImage())
            {
                // Create SKSurface for drawing with padding for cleaner edges
                int padding = 10;
                // Padding is added on both sides: a 600 x 600 chart gives a 620 x 620 image with
                // the chart drawn at (10, 10).
                int totalWidth = width + padding * 2;
                int totalHeight = height + padding * 2;
                using (SKSurface surface = SKSurface.Create(new SKImageInfo(totalWidth, totalHeight)))
                {
                    SKCanvas canvas = surface.Canvas;
                    canvas.Clear(SKColors.White);
                    
                    // Draw pie chart centered
                    canvas.DrawImage(image, padding, padding);
                    
                    // Save to file
                    using (SKImage finalImage = surface.Snapshot())
                    using (SKData data = finalImage.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        // An IOException, such as a locked file, is passed on to the caller.
                        using (FileStream fs = File.Create(fileName))
                        {
                            data.SaveTo(fs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the pie chart with legend to a PNG file
        /// </summary>
        public void SaveToPngWithLegend(string fileName, int pieWidth, int pieHeight, int legendWidth = 300)
        {
            // Use _currentViewModel if available, otherwise get from DataContext
            var viewModel = _currentViewModel ?? this.DataContext as PieBase_VM;
            
            if (viewModel?.PieSeriesCollection == null || viewModel.PieSeriesCollection.Count == 0)
                return;

            // Legend space is added to the right of the pie: for 600 x 600 with the default 300
            // legend the image is 920 x 620.
            int totalWidth = pieWidth + legendWidth;
            int totalHeight = pieHeight;

            // Add padding for cleaner edges
            int padding = 10;
            int paddedTotalWidth = totalWidth + padding * 2;
            int paddedTotalHeight = totalHeight + padding * 2;

            using (SKSurface surface = SKSurface.Create(new SKImageInfo(paddedTotalWidth, paddedTotalHeight)))
            {
                SKCanvas canvas = surface.Canvas;
                canvas.Clear(SKColors.White);

                // Draw pie chart with padding
                var exportChart = new SKPieChart
                {
                    Width = pieWidth,
                    Height = pieHeight,
                    Series = viewModel.PieSeriesCollection,
                    LegendPosition = LegendPosition.Hidden
                };

                using (SKImage image = exportChart.GetImage())
                {
                    canvas.DrawImage(image, padding, padding);
                    
                    // Draw legend with total values inside rounded box
                    DrawLegend(canvas, viewModel.PieSeriesCollection, pieWidth + padding, pieHeight + padding * 2, legendWidth, padding);

                    using (SKImage finalImage = surface.Snapshot())
                    using (SKData data = finalImage.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        using (FileStream fs = File.Create(fileName))
                        {
                            data.SaveTo(fs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Slice names must follow "title | count | percent"; missing parts become empty strings
        /// and a count that is not an integer is left out of the total.
        /// </summary>
        private static void DrawLegend(SKCanvas canvas, IEnumerable<ISeries> series, int offsetX, int totalHeight, int legendWidth, int marginOffset)
        {
            // Collect legend items and calculate total
            var legendItems = new List<(string title, string value, string percent, SKColor color)>();
            int grandTotal = 0;

            foreach (var item in series)
            {
                // Only PieSeries<double> with a solid fill are listed, so other series are neither
                // drawn nor counted in the total.
                if (item is PieSeries<double> pieItem)
                {
                    var solidPaint = pieItem.Fill as SolidColorPaint;
                    if (solidPaint != null)
                    {
                        var parts = pieItem.Name?.Split('|') ?? Array.Empty<string>();
                        string title = parts.Length > 0 ? parts[0].Trim() : "";
                        string value = parts.Length > 1 ? parts[1].Trim() : "";
                        string percent = parts.Length > 2 ? parts[2].Trim() : "";
                        
                        // Parse value to get number
                        if (int.TryParse(value, out int valNum))
                            grandTotal += valNum;
                        
                        legendItems.Add((title, value, percent, solidPaint.Color));
                    }
                }
            }

            // Calculate box dimensions
            int boxHeight = totalHeight - marginOffset * 2;  // Account for margins on top and bottom
            // Each row takes 28 px, plus 40 for top and bottom padding and 30 for the total row: 5
            // slices give 210 px.
            int contentHeight = legendItems.Count * 28 + 40 + 30; // items + padding + total row
            // If there are more rows than fit, boxHeight minus contentHeight is negative and the
            // box starts above the margin.
            int boxY = marginOffset + (boxHeight - contentHeight) / 2; // Center vertically
            int boxX = offsetX + 20;  // Align with legend icons

            // Draw rounded box background
            using (var boxPaint = new SKPaint { Color = new SKColor(85, 85, 85), Style = SKPaintStyle.Fill })
            {
                // The box is 40 px narrower than the legend area, with 20 px left on each side.
                SKRect boxRect = new SKRect(boxX, boxY, boxX + legendWidth - 40, boxY + contentHeight);
                canvas.DrawRoundRect(boxRect, 4, 4, boxPaint);
                
                // Border
                using (var borderPaint = new SKPaint { Color = SKColors.AntiqueWhite, Style = SKPaintStyle.Stroke, StrokeWidth = 2 })
                {
                    canvas.DrawRoundRect(boxRect, 4, 4, borderPaint);
                }
            }

            // Draw legend items
            using (var textPaint = new SKPaint { Color = SKColors.White, TextSize = 14, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("Segoe UI") })
            using (var boxPaintRect = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke, StrokeWidth = 1 })
            {
                int currentY = boxY + 20;

                foreach (var (title, value, percent, color) in legendItems)
                {
                    // Draw color square
                    using (var paint = new SKPaint { Color = color, Style = SKPaintStyle.Fill })
                    {
                        SKRect rect = new SKRect(boxX + 20, currentY, boxX + 20 + 15, currentY + 15);
                        canvas.DrawRect(rect, paint);
                        canvas.DrawRect(rect, boxPaintRect);
                        
                        // Draw percent | title (percent BEFORE title)
                        int titleX = boxX + 20 + 15 + 8;
                        canvas.DrawText(percent, titleX, currentY + 15 - 2, textPaint);
                        
                        // The title starts a fixed 50 px after the percent, so a percent text
                        // wider than that overlaps the title.
                        int textX2 = titleX + 50; // Fixed spacing to title
                        canvas.DrawText(title, textX2, currentY + 15 - 2, textPaint);
                        
                        // Draw value (right aligned)
                        float valueW = textPaint.MeasureText(value);
                        // Values are right-aligned to 20 px inside the box's right edge, the same
                        // edge used by the separator line and the total.
                        int valueXPos = boxX + legendWidth - 40 - 20 - (int)valueW;
                        canvas.DrawText(value, valueXPos, currentY + 15 - 2, textPaint);
                        
                        currentY += 28;
                    }
                }

                // Draw separator line
                using (var linePaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Stroke, StrokeWidth = 1 })
                {
                    canvas.DrawLine(boxX + 20, currentY, boxX + legendWidth - 40 - 20, currentY, linePaint);
                    currentY += 8;
                }

                // Draw grand total row (right aligned)
                using (var totalPaint = new SKPaint { Color = SKColors.White, TextSize = 16, IsAntialias = true, FakeBoldText = true, Typeface = SKTypeface.FromFamilyName("Segoe UI") })
                {
                    // The total is the sum of the parsed slice counts, not the view model's
                    // ActivityCount.
                    string totalText = grandTotal.ToString();
                    float totalW = totalPaint.MeasureText(totalText);
                    canvas.DrawText(totalText, boxX + legendWidth - 40 - 20 - totalW, currentY + 14, totalPaint);
                }
            }
        }
    }
}
