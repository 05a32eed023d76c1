/*
 * Draws a two-tier date header, 44 units high, for a Gantt chart from a GanttTimeScale.
 * SetTimeScale stores the scale, sizes the element to the scale's total width and asks WPF to
 * redraw. OnRender then paints the background and tier borders, asks the scale for top and bottom
 * ticks over the element's width, and writes a centred label in each cell. At Day zoom it shades
 * Saturday and Sunday cells, and it writes a "Today" label when today's position falls within the
 * width. Nothing is drawn until SetTimeScale has been called.
 */
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using System;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.WBS.Gantt
{
    /// <summary>
    /// Timeline header for the Gantt chart.
    /// Renders a two-tier date header: the top tier shows the time scale's coarse ticks,
    /// the bottom tier its fine ticks. Weekends are shaded at day zoom.
    /// </summary>
    public class GanttDateHeader : FrameworkElement
    {
        /// <summary>
        /// Stays null until SetTimeScale runs, and OnRender returns early while it is null.
        /// </summary>
        private GanttTimeScale? _timeScale;

        // ── Shared brushes ──
        private static readonly Brush _headerBgBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#FAFAFA"));
        private static readonly Brush _headerBorderBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#E0E0E0"));
        private static readonly Brush _weekendBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#F5F5F5"));
        private static readonly Brush _headerTextBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#333333"));
        private static readonly Brush _lightTextBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#666666"));
        private static readonly Brush _todayLineBrush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#E53935"));
        private static readonly Pen _headerBorderPen = new Pen(_headerBorderBrush, 1);
        private static readonly Typeface _headerTypeface = new Typeface("Segoe UI");

        /// <summary>
        /// Freezing makes the shared static brushes and pen unmodifiable. WPF needs that before one
        /// Freezable can be used from more than one thread, and it also lets WPF skip change
        /// tracking on every instance.
        /// </summary>
        static GanttDateHeader()
        {
            _headerBgBrush.Freeze();
            _headerBorderBrush.Freeze();
            _weekendBrush.Freeze();
            _headerTextBrush.Freeze();
            _lightTextBrush.Freeze();
            _todayLineBrush.Freeze();
            _headerBorderPen.Freeze();
        }

        /// <summary>
        /// Configures the header with the given time scale.
        /// </summary>
        public void SetTimeScale(GanttTimeScale timeScale)
        {
            _timeScale = timeScale;
            // Matching the scale's TotalWidth lets OnRender span the whole timeline, because it
            // reads Width as its drawing width.
            Width = timeScale.TotalWidth;
            // OnRender hard-codes the same 44.0 height, so both values must change together.
            Height = 44.0;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_timeScale == null) return;

            double w = Width;
            double h = 44.0;
            double topH = h / 2.0;  // Top tier
            double botH = h / 2.0;  // Bottom tier

            // Background
            dc.DrawRectangle(_headerBgBrush, null, new Rect(0, 0, w, h));

            // Horizontal divider between the two tiers
            dc.DrawLine(_headerBorderPen, new Point(0, topH), new Point(w, topH));
            // Bottom border
            dc.DrawLine(_headerBorderPen, new Point(0, h), new Point(w, h));

            // ── Top tier labels ──
            var topTicks = _timeScale.GetTopHeaderTicks(0, w);
            foreach (var (tickDate, label, x, spanWidth) in topTicks)
            {
                // Vertical divider
                dc.DrawLine(_headerBorderPen, new Point(x, 0), new Point(x, topH));

                // Label centered in the cell
                var ft = CreateFormattedText(label, 10.0,
                    _headerTextBrush, bold: true);
                // Centres the label in its cell. With x=100, spanWidth=60 and a label 40 wide,
                // labelX is 110. With a label 80 wide, labelX would be 90, so the clamp moves it
                // to 102 and the text runs right rather than into the previous cell.
                double labelX = x + (spanWidth - ft.Width) / 2;
                if (labelX < x + 2) labelX = x + 2; // left-clamp
                dc.DrawText(ft, new Point(labelX, (topH - ft.Height) / 2));
            }

            // ── Bottom tier labels ──
            var bottomTicks = _timeScale.GetBottomHeaderTicks(0, w);
            foreach (var (tickDate, label, x, spanWidth) in bottomTicks)
            {
                // Vertical divider
                dc.DrawLine(_headerBorderPen, new Point(x, topH), new Point(x, h));

                // Weekend shading
                if (_timeScale.CurrentZoom == ZoomLevel.Day)
                {
                    // The tick's date decides the shading, so only Day zoom gives one cell per
                    // weekday.
                    var dayOfWeek = tickDate.DayOfWeek;
                    if (dayOfWeek == DayOfWeek.Saturday || dayOfWeek == DayOfWeek.Sunday)
                    {
                        // Shading fills only the bottom tier and is painted before the label, so
                        // the text sits on top.
                        dc.DrawRectangle(_weekendBrush, null,
                            new Rect(x, topH, spanWidth, botH));
                    }
                }

                // Label centered in the cell
                var ft = CreateFormattedText(label, 9.0,
                    _lightTextBrush, bold: false);
                double labelX = x + (spanWidth - ft.Width) / 2;
                if (labelX < x + 1) labelX = x + 1;
                // The bottom-tier label is centred vertically within the lower half by offsetting
                // it by topH.
                dc.DrawText(ft, new Point(labelX, topH + (botH - ft.Height) / 2));
            }

            // ── Today marker ──
            double todayX = _timeScale.DateToX(DateTime.Today);
            // Today is marked only when its x lies within the drawn width, with a label drawn 2
            // units to the right of that position at the top edge.
            if (todayX >= 0 && todayX <= w)
            {
                var ft = CreateFormattedText("Today", 8.0,
                    _todayLineBrush, bold: false);
                dc.DrawText(ft, new Point(todayX + 2, 2));
            }
        }

        /// <summary>
        /// Bold text uses the SemiBold weight of the same font family. PixelsPerDip is read from a
        /// new DrawingVisual on each call, so the text scales to the current display DPI.
        /// </summary>
        private static FormattedText CreateFormattedText(string text, double size,
            Brush brush, bool bold)
        {
            return new FormattedText(
                text, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                bold ? new Typeface(_headerTypeface.FontFamily, FontStyles.Normal,
                    FontWeights.SemiBold, FontStretches.Normal) : _headerTypeface,
                size, brush,
                VisualTreeHelper.GetDpi(new DrawingVisual()).PixelsPerDip);
        }
    }
}
