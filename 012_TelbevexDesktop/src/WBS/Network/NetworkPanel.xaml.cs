/*
 * Draws an activity network onto a canvas from a layout the caller has already computed: lane
 * bands, dependency arrows, and activity or milestone nodes, each placed at the coordinates given
 * in the three visual classes. Render rebuilds everything from scratch and records each drawn edge
 * in _edges. The hover handlers use that list to highlight the links touching the node under the
 * mouse, and then restore each edge's stored look. Ctrl+wheel and FitToWindow change only the zoom
 * scale, never the layout coordinates. Double-clicks and context menus raise NodeActivated for set
 * nodes, or open activity details for single activities.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.WBS.Network
{
    /// <summary>
    /// One box or diamond on the diagram; Render reads its position, size and colours, and the
    /// hover and click wiring uses ActivityId and SetKey.
    /// </summary>
    public sealed class NetworkNodeVisual
    {
        public int ActivityId { get; init; }
        public string Title { get; init; } = "";
        public string Lane { get; init; } = "";
        /// <summary>
        /// Colour strings go through the Brush helper, so a string the converter rejects is drawn
        /// as white rather than throwing.
        /// </summary>
        public string FillHex { get; set; } = "#FFFFFF";
        public string AccentHex { get; set; } = "#90A4AE";
        public string DisciplineHex { get; set; } = "#607D8B";
        public string DisciplineCode { get; set; } = "";
        public string IconName { get; set; } = "";
        public string Subtitle { get; init; } = "";
        /// <summary>The activity's state, shown in the node's tooltip.</summary>
        public int State { get; init; }
        public bool IsMilestone { get; init; }
        /// <summary>Signed off; noted in the node's tooltip.</summary>
        public bool IsComplete { get; init; }
        public bool IsCritical { get; set; }
        /// <summary>
        /// Top-left corner in canvas units; for a milestone, X is the left tip of the diamond and Y
        /// plus half of Height is its vertical centre.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>Set key when this node represents a whole activity set.</summary>
        public string? SetKey { get; init; }
        /// <summary>
        /// Drawn only when HasStateSummary is also true; either one alone shows no bar.
        /// </summary>
        public Brush? StateRollupBrush { get; set; }
        public string StateTotalText { get; set; } = "";
        public string StateSummaryAgeText { get; set; } = "";
        public bool HasStateSummary { get; set; }
    }

    /// <summary>
    /// A dependency line from (X1,Y1) to (X2,Y2); the arrowhead is placed at the second point, so
    /// the layout must end the line where the head should touch.
    /// </summary>
    public sealed class NetworkEdgeVisual
    {
        public int FromId { get; init; }
        public int ToId { get; init; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public bool IsCritical { get; set; }
    }

    /// <summary>
    /// A horizontal band drawn across the full canvas width from Y; a band with zero or negative
    /// Height is skipped.
    /// </summary>
    public sealed class NetworkLaneVisual
    {
        public string Title { get; init; } = "";
        public string FillHex { get; set; } = "#F7F7F7";
        public double Y { get; set; }
        public double Height { get; set; }
    }

    public partial class NetworkPanel : UserControl
    {
        // Palette; critical work is drawn in red.
        private static readonly Brush CriticalStroke = new SolidColorBrush(Color.FromRgb(0xD3, 0x2F, 0x2F));
        private static readonly Brush EdgeStroke     = new SolidColorBrush(Color.FromRgb(0x90, 0x9C, 0xA6));
        private static readonly Brush HoverStroke    = new SolidColorBrush(Color.FromRgb(0x0E, 0x7C, 0x86));
        private static readonly Brush InkText        = new SolidColorBrush(Color.FromRgb(0x1A, 0x21, 0x27));
        private static readonly Brush MutedText      = new SolidColorBrush(Color.FromRgb(0x5B, 0x67, 0x70));
        private static readonly Brush NodeBorder     = new SolidColorBrush(Color.FromRgb(0x9E, 0xA8, 0xB0));

        /// <summary>
        /// Filled by Render and read by the hover handlers; it holds each edge's original
        /// thickness, opacity and stroke so that ClearHighlight can restore them exactly.
        /// </summary>
        private readonly List<EdgeVisual> _edges = new();

        /// <summary>Raised when the user double-clicks a set node (or uses its context menu).
        /// The host drills into the set's activities.</summary>
        public event Action<NetworkNodeVisual>? NodeActivated;

        public NetworkPanel()
        {
            InitializeComponent();
            PreviewMouseWheel += OnWheel;
        }

        private void OnWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Ctrl on its own zooms; with Shift or Alt also held, the wheel falls through to
            // normal scrolling.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            // Each notch scales by 10%, for example 1.0 to 1.1, and near the top 2.9 times 1.1
            // gives 3.19, which the clamp caps at 3.0.
            var f = e.Delta > 0 ? 1.1 : 1 / 1.1;
            zoom.ScaleX = Math.Clamp(zoom.ScaleX * f, 0.15, 3.0);
            zoom.ScaleY = zoom.ScaleX;
            // Marking the event handled stops the surrounding scroller from also scrolling on the
            // same wheel notch.
            e.Handled = true;
        }

        private static Brush Brush(string hex)
        {
            try { var b = (Brush)new BrushConverter().ConvertFromString(hex)!; return b; }
            catch { return System.Windows.Media.Brushes.White; }
        }

        /// <summary>
        /// Thk, Op and Stroke are the resting values set in Render, kept so that a highlight can be
        /// undone.
        /// </summary>
        private sealed record EdgeVisual(int From, int To, Line Line, Polygon Head, double Thk, double Op, Brush Stroke);

        /// <summary>Wires hover-highlight + double-click drill + a context menu onto a diagram node.</summary>
        private void AttachNodeInteractions(FrameworkElement el, NetworkNodeVisual n)
        {
            var cm = new ContextMenu();
            if (n.SetKey != null)
            {
                var drillSet = new MenuItem { Header = "Drill into activities" };
                drillSet.Click += (_, _) => NodeActivated?.Invoke(n);
                cm.Items.Add(drillSet);
                // A double-click is detected as a second left-button press, using ClickCount.
                el.MouseLeftButtonDown += (_, e) => { if (e.ClickCount == 2) NodeActivated?.Invoke(n); };
            }
            else
            {
                var open = new MenuItem { Header = "Open Activity Details" };
                // Non-set nodes open the details view for their own activity rather than raising
                // NodeActivated.
                open.Click += (_, _) => OpenActivityDetails.Go(n.ActivityId);
                cm.Items.Add(open);
                el.MouseLeftButtonDown += (_, e) => { if (e.ClickCount == 2) OpenActivityDetails.Go(n.ActivityId); };
            }
            el.ContextMenu = cm;
            el.Cursor = Cursors.Hand;
            el.MouseEnter += (_, _) => HighlightNode(n.ActivityId);
            el.MouseLeave += (_, _) => ClearHighlight();
        }

        /// <summary>Dims every dependency edge except those touching the hovered node — the
        /// selected task's incoming and outgoing links light up in place.</summary>
        private void HighlightNode(int activityId)
        {
            foreach (var e in _edges)
            {
                // An edge lights up when the hovered node is at either end, so both incoming and
                // outgoing links show.
                var on = e.From == activityId || e.To == activityId;
                e.Line.Opacity = on ? 1.0 : 0.06;
                e.Head.Opacity = on ? 1.0 : 0.06;
                // Both kinds of edge reach at least 2.6 when lit: a critical edge goes from 2.2 to
                // 2.6, and a plain edge from 1.1 to 2.6.
                e.Line.StrokeThickness = on ? Math.Max(e.Thk, 2.6) : e.Thk;
                if (on)
                {
                    e.Line.Stroke = HoverStroke;
                    e.Head.Fill = HoverStroke;
                    // Nodes keep z-index 0, so lit edges are drawn above the node boxes they
                    // cross.
                    Panel.SetZIndex(e.Line, 50);
                    Panel.SetZIndex(e.Head, 50);
                }
            }
        }

        private void ClearHighlight()
        {
            foreach (var e in _edges)
            {
                e.Line.Opacity = e.Op;
                e.Head.Opacity = e.Op;
                e.Line.StrokeThickness = e.Thk;
                e.Line.Stroke = e.Stroke;
                e.Head.Fill = e.Stroke;
                Panel.SetZIndex(e.Line, 0);
                Panel.SetZIndex(e.Head, 0);
            }
        }

        public void FitToWindow()
        {
            if (canv.Width <= 0 || canv.Height <= 0) return;
            // Until the scroller has measured its viewport, its width is 0, so the control's own
            // size is used instead.
            var viewW = scroller.ViewportWidth > 0 ? scroller.ViewportWidth : ActualWidth;
            var viewH = scroller.ViewportHeight > 0 ? scroller.ViewportHeight : ActualHeight;
            if (viewW <= 0 || viewH <= 0) return;
            // The smaller ratio makes the whole canvas fit: a 2000×1000 canvas in an 800×600 view
            // gives min(0.4, 0.6) = 0.4.
            var scale = Math.Min(viewW / canv.Width, viewH / canv.Height);
            // The upper limit of 1.0 means a small diagram is never enlarged past its natural
            // size.
            scale = Math.Clamp(scale, 0.1, 1.0);
            zoom.ScaleX = zoom.ScaleY = scale;
        }

        public void Render(IReadOnlyList<NetworkNodeVisual> nodes, IReadOnlyList<NetworkEdgeVisual> edges,
                           IReadOnlyList<NetworkLaneVisual> lanes,
                           double canvasWidth, double canvasHeight)
        {
            canv.Children.Clear();
            // Clearing here keeps hover handlers from touching lines that are no longer on the
            // canvas.
            _edges.Clear();
            // A floor of 100 keeps an empty or tiny layout from producing a zero-size canvas.
            canv.Width  = Math.Max(canvasWidth, 100);
            canv.Height = Math.Max(canvasHeight, 100);

            // Lanes go in first, then edges, then nodes: at equal z-index later children draw on
            // top, so nodes cover the line ends beneath them.
            foreach (var l in lanes)
            {
                if (l.Height <= 0) continue;
                var bg = new Rectangle
                {
                    Width = canv.Width, Height = l.Height,
                    Fill = Brush(l.FillHex), Opacity = 0.55,
                };
                Canvas.SetLeft(bg, 0);
                Canvas.SetTop(bg, l.Y);
                canv.Children.Add(bg);
            }

            foreach (var e in edges)
            {
                var crit = e.IsCritical;
                var stroke = crit ? CriticalStroke : EdgeStroke;
                var thk    = crit ? 2.2 : 1.1;
                var op     = crit ? 0.95 : 0.7;
                var line = new Line
                {
                    X1 = e.X1, Y1 = e.Y1, X2 = e.X2, Y2 = e.Y2,
                    Stroke = stroke, StrokeThickness = thk, Opacity = op,
                };
                // The head gets the same stroke brush and opacity as its line so that the two read
                // as one arrow.
                var head = ArrowHead(e.X1, e.Y1, e.X2, e.Y2, stroke);
                head.Opacity = op;
                canv.Children.Add(line);
                canv.Children.Add(head);
                _edges.Add(new EdgeVisual(e.FromId, e.ToId, line, head, thk, op, stroke));
            }

            foreach (var n in nodes)
            {
                if (n.IsMilestone) DrawMilestone(n);
                else DrawActivity(n);
            }
        }

        private void DrawActivity(NetworkNodeVisual n)
        {
            var grid = new Grid();
            // The fixed icon column is kept even when no icon loads, so titles stay aligned from
            // node to node.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });  // icon column
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var img = LoadIcon(n.IconName);
            if (img != null)
            {
                var icon = new Image
                {
                    Source = img,
                    Width = 18, Height = 18, Stretch = Stretch.Uniform,
                    Margin = new Thickness(3, 0, 0, 0),
                };
                Grid.SetColumn(icon, 0);
                grid.Children.Add(icon);
            }

            // When a state bar will sit at the bottom, the text is pinned to the top so that the
            // two do not overlap.
            var text = new StackPanel { Margin = new Thickness(4, 3, 4, 3), VerticalAlignment = n.HasStateSummary ? VerticalAlignment.Top : VerticalAlignment.Center };
            text.Children.Add(new TextBlock
            {
                Text = n.Title,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontSize = 10.5,
                MaxHeight = n.Height - 4,
                FontWeight = string.IsNullOrEmpty(n.Subtitle) ? FontWeights.Normal : FontWeights.SemiBold,
                Foreground = InkText,
            });
            if (!n.HasStateSummary && !string.IsNullOrEmpty(n.Subtitle))
                text.Children.Add(new TextBlock
                {
                    Text = n.Subtitle,
                    FontSize = 9,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 1, 0, 0),
                    Foreground = MutedText,
                });
            Grid.SetColumn(text, 1);
            grid.Children.Add(text);

            if (!string.IsNullOrEmpty(n.DisciplineCode))
            {
                var badge = new TextBlock
                {
                    Text = n.DisciplineCode,
                    Foreground = Brush(n.DisciplineHex),
                    FontSize = 8, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 0, 3, 1),
                };
                Grid.SetColumn(badge, 1);
                grid.Children.Add(badge);
            }

            if (n.HasStateSummary && n.StateRollupBrush != null)
            {
                var barHolder = new Grid();
                // Two copies of the total share one grid cell; this darker copy is shifted down by
                // 1 behind the white one as a drop shadow.
                var shadow = new TextBlock
                {
                    Text = n.StateTotalText,
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.Black,
                    Opacity = 0.35,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 1, 0, 0),
                };
                barHolder.Children.Add(shadow);
                barHolder.Children.Add(new TextBlock
                {
                    Text = n.StateTotalText,
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                });

                var stateBar = new Border
                {
                    Background = n.StateRollupBrush,
                    BorderBrush = Brush("#33000000"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Height = 14,
                    Margin = new Thickness(4, 0, 4, 3),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Child = barHolder,
                    ToolTip = string.IsNullOrEmpty(n.StateSummaryAgeText) ? "Activity state distribution" : "Activity state distribution\n" + n.StateSummaryAgeText,
                };

                // Spanning both columns stretches the bar under the icon as well as the text.
                Grid.SetColumn(stateBar, 0);
                Grid.SetColumnSpan(stateBar, 2);
                grid.Children.Add(stateBar);
            }

            var border = new Border
            {
                Width = n.Width, Height = n.Height,
                Background = Brush(n.FillHex),
                CornerRadius = new CornerRadius(5),
                BorderBrush = n.IsCritical ? CriticalStroke : Brush(n.AccentHex),
                BorderThickness = new Thickness(n.IsCritical ? 2.8 : 2),
                ClipToBounds = true,
                Child = grid,
                ToolTip = $"{n.Title}\nDiscipline: {n.Lane}\nStatus: {(ActivityInstance.State)n.State}" + (n.IsComplete ? " (signed off)" : "") + (n.IsCritical ? "\n● Critical path" : ""),
            };
            AttachNodeInteractions(border, n);
            Canvas.SetLeft(border, n.X);
            Canvas.SetTop(border, n.Y);
            canv.Children.Add(border);
        }

        private static System.Windows.Media.Imaging.BitmapImage? LoadIcon(string iconName)
        {
            // A null result leaves the icon column empty; blank names and any exception while
            // building the image both give null.
            if (string.IsNullOrWhiteSpace(iconName)) return null;
            try
            {
                var uri = new Uri("/drawable-hdpi/" + iconName, UriKind.Relative);
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }
            catch { return null; }
        }

        private void DrawMilestone(NetworkNodeVisual n)
        {
            // The diamond is at most 34 units tall and wide; for a node with Height 40, size is
            // 34, cx is X+17 and cy is Y+20.
            var size = Math.Min(n.Height, 34);
            var cx = n.X + size / 2;
            var cy = n.Y + n.Height / 2;
            var diamond = new Polygon
            {
                Points = new System.Windows.Media.PointCollection
                {
                    new System.Windows.Point(cx, cy - size / 2),
                    new System.Windows.Point(cx + size / 2, cy),
                    new System.Windows.Point(cx, cy + size / 2),
                    new System.Windows.Point(cx - size / 2, cy),
                },
                Fill = Brush(n.AccentHex),
                Stroke = n.IsCritical ? CriticalStroke : new SolidColorBrush(Color.FromRgb(0x55, 0x60, 0x68)),
                StrokeThickness = n.IsCritical ? 2.6 : 1.2,
                ToolTip = $"◆ {n.Title}\nGate / milestone\nState: {(ActivityInstance.State)n.State}" + (n.IsComplete ? " (signed off — gate met)" : "") + (n.IsCritical ? "\n● Critical path" : ""),
            };
            AttachNodeInteractions(diamond, n);
            canv.Children.Add(diamond);
            var tb = new TextBlock
            {
                Text = n.Title,
                FontSize = 9.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = Math.Max(40, n.Width - size - 6),
                Foreground = InkText,
            };
            Canvas.SetLeft(tb, n.X + size + 4);
            // Starting the label 7 above centre roughly centres its 9.5-size line on the diamond;
            // only the diamond gets hover and click handling.
            Canvas.SetTop(tb, cy - 7);
            canv.Children.Add(tb);
        }

        private static Polygon ArrowHead(double x1, double y1, double x2, double y2, Brush fill)
        {
            var dx = x2 - x1; var dy = y2 - y1;
            // For a zero-length edge len becomes 1, so ux and uy are 0 and all three points fall
            // on the tip instead of dividing by zero.
            var len = Math.Sqrt(dx * dx + dy * dy); if (len < 0.001) len = 1;
            var ux = dx / len; var uy = dy / len;
            var tip  = new System.Windows.Point(x2, y2);
            // The base sits 7 units back along the edge with a 3.5 half-width perpendicular to it;
            // for an edge from (0,0) to (10,0), the points are (10,0), (3,-3.5) and (3,3.5).
            var left = new System.Windows.Point(x2 - 7 * ux + 3.5 * uy, y2 - 7 * uy - 3.5 * ux);
            var rgt  = new System.Windows.Point(x2 - 7 * ux - 3.5 * uy, y2 - 7 * uy + 3.5 * ux);
            return new Polygon
            {
                Points = new System.Windows.Media.PointCollection { tip, left, rgt },
                Fill = fill,
            };
        }
    }
}
