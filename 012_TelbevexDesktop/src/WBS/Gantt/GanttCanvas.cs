/*
 * Draws the row area of a WPF Gantt chart from a GanttLayout and a GanttTimeScale, which SetLayout
 * stores before it sizes the element and asks for a repaint. OnRender paints in layers:
 * background, level tints and stripes, weekend shading, grid lines, selection, hover, bars and the
 * today line. Mouse handlers find the row under the pointer with a binary search over the layout's
 * rows, then update the selection or hover index and raise BarClicked, BarHovered or BarHoverLeft.
 * Ctrl plus the wheel rescales the time scale, has the layout recompute its pixel positions,
 * resizes, repaints and raises ZoomChanged. Brushes, pens and the two per-colour brush caches are
 * static, so every instance shares them.
 */
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.WBS.Gantt;

/// <summary>
/// The rendering surface for the Gantt chart. Draws bars, grid lines,
/// milestones, tooltips, etc. Designed for high-frequency repaint
/// during zoom operations.
/// </summary>
public class GanttCanvas : FrameworkElement
{
    // ── Data bindings ──────────────────────────────────────────────
    private GanttLayout _layout;
    private GanttTimeScale _timeScale;
    /// <summary>
    /// Both indexes are positions in _layout.Rows, with -1 meaning no row; OnRender checks them
    /// against Rows.Count before it indexes.
    /// </summary>
    private int _selectedRowIndex = -1;
    private int _hoverRowIndex = -1;

    // ── Colours & styling ──────────────────────────────────────────
    private static readonly Brush _todayLineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E53935")); // red for today
    private static readonly Brush _weekendBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F5F5F5"));
    private static readonly Brush _headerBgBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FAFAFA"));
    private static readonly Brush _headerBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0E0E0"));
    private static readonly Brush _gridLineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F0F0F0"));
    /// <summary>
    /// At 0.6 opacity the selection fill lets the row's level tint and stripe show through it.
    /// </summary>
    private static readonly Brush _selectionBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BBDEFB")) { Opacity = 0.6 };
    private static readonly Brush _hoverBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E3F2FD"));
    private static readonly Brush _altRowBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8F9FA"));
    private static readonly Brush _textBrush = Brushes.Black;
    private static readonly Brush _lightTextBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
    private static readonly Brush _headerTextBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
    /// <summary>
    /// Black at 0.2 opacity darkens whatever part of a bar it covers, so the progress part reads as
    /// a darker share of the bar's own colour.
    /// </summary>
    private static readonly Brush _progressBrush = new SolidColorBrush(Colors.Black) { Opacity = 0.2 };
    private static readonly Brush _dueDateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D32F2F"));
    private static readonly Brush _labelHaloBrush = new SolidColorBrush(Colors.White) { Opacity = 0.85 };
    private static readonly Brush _barHighlightBrush = new SolidColorBrush(Colors.White) { Opacity = 0.25 };

    /// <summary>
    /// These pens are assigned in the static constructor because each one is built from a brush
    /// that must be frozen first.
    /// </summary>
    private static readonly Pen _todayPen;
    private static readonly Pen _headerBorderPen;
    private static readonly Pen _gridLinePen;
    private static readonly Typeface _labelTypeface = new Typeface("Segoe UI");
    /// <summary>
    /// The header typeface is used only for its font family, when CreateFormattedText builds the
    /// semi-bold variant.
    /// </summary>
    private static readonly Typeface _headerTypeface = new Typeface("Segoe UI");

    // Level-tint cache so we don't re-parse hex colours every row every frame
    private static readonly Dictionary<string, Brush> _levelTintCache = new();
    /// <summary>
    /// Both caches are keyed by the exact hex string, so differently written forms of one colour
    /// get separate entries, and entries are never removed; only OnRender fills them.
    /// </summary>
    private static readonly Dictionary<string, Brush> _levelStripeCache = new();

    /// <summary>
    /// Freezing makes each static brush unchangeable, which lets every canvas instance share it and
    /// lets WPF skip change tracking when it draws with it.
    /// </summary>
    static GanttCanvas()
    {
        // Freeze all static brushes for better performance
        _todayLineBrush.Freeze();
        _weekendBrush.Freeze();
        _headerBgBrush.Freeze();
        _headerBorderBrush.Freeze();
        _gridLineBrush.Freeze();
        _textBrush.Freeze();
        _lightTextBrush.Freeze();
        _headerTextBrush.Freeze();
        _progressBrush.Freeze();
        _dueDateBrush.Freeze();
        _altRowBrush.Freeze();
        _labelHaloBrush.Freeze();
        _barHighlightBrush.Freeze();
        _selectionBrush.Freeze();
        _hoverBrush.Freeze();

        // Pens need frozen brushes too
        _todayPen = new Pen(_todayLineBrush, 1.5) { DashStyle = DashStyles.Dash };
        // Each pen is frozen right after it is built, as the brushes were, so it can be shared in
        // the same way.
        _todayPen.Freeze();
        _headerBorderPen = new Pen(_headerBorderBrush, 1.0);
        _headerBorderPen.Freeze();
        _gridLinePen = new Pen(_gridLineBrush, 0.5);
        _gridLinePen.Freeze();
    }

    // ── Events ─────────────────────────────────────────────────────
    /// <summary>Fires when a bar is clicked (nodeId).</summary>
    public event EventHandler<int> BarClicked;

    /// <summary>Fires with tooltip data when hovering over a bar.</summary>
    public event EventHandler<GanttTooltipData> BarHovered;

    /// <summary>Fires when no bar is being hovered (mouse moved away).</summary>
    public event EventHandler BarHoverLeft;

    /// <summary>Fires when zoom level changes.</summary>
    public event EventHandler ZoomChanged;

    // ── Tooltip state tracking ─────────────────────────────────────
    private int _tooltipRowIndex = -1;
    /// <summary>
    /// These two fields make BarHovered fire once when the pointer enters a bar and BarHoverLeft
    /// fire once when it leaves, rather than on every mouse move.
    /// </summary>
    private bool _tooltipActive;

    /// <summary>
    /// Both references are stored before UpdateSize, which needs both of them. The layout object is
    /// kept by reference, and a later Ctrl+wheel zoom changes its pixel positions in place.
    /// </summary>
    public void SetLayout(GanttLayout layout, GanttTimeScale timeScale)
    {
        _layout = layout;
        _timeScale = timeScale;
        UpdateSize();
        InvalidateVisual();
    }

    /// <summary>
    /// Scans the rows in order and selects the first one whose NodeId matches. An id that matches
    /// no row clears the selection, and the canvas still repaints. BarClicked is not raised here.
    /// </summary>
    public void SelectRow(int nodeId)
    {
        if (_layout == null) return;
        _selectedRowIndex = -1;
        foreach (var row in _layout.Rows)
        {
            if (row.NodeId == nodeId)
            {
                _selectedRowIndex = row.RowIndex;
                break;
            }
        }
        InvalidateVisual();
    }

    /// <summary>
    /// Height is the bottom edge of the last row, so it relies on rows being ordered top to bottom;
    /// for example, a last row at Y=280 with Height=40 gives 320. An empty layout gives 0. Setting
    /// Width and Height fixes the element's size for any enclosing scroll area.
    /// </summary>
    private void UpdateSize()
    {
        if (_layout == null || _timeScale == null) return;
        double h = _layout.Rows.Count > 0
            ? _layout.Rows[^1].Y + _layout.Rows[^1].Height
            : 0;
        double w = _timeScale.TotalWidth;
        Width = w;
        Height = h;
    }

    /// <summary>
    /// Each drawing covers the ones before it, so the order matters: tints go under the grid,
    /// selection goes under hover, and the today line is drawn on top of the bars.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        if (_layout == null || _timeScale == null) return;

        // Reads the Width and Height that UpdateSize set, not the arranged size.
        double totalHeight = Height;
        double totalWidth = Width;

        // ── Background (row area only — header is drawn by GanttControl) ──
        dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, totalWidth, totalHeight));

        // ── Row backgrounds with level tint ─────────────────────────
        foreach (var row in _layout.Rows)
        {
            // Rows without a bar still get their tint, stripe and grid line.
            double y = row.Y;
            double rh = row.Height;

            // Level tint overlay + left accent stripe (no row-parity shading)
            var tint = GetLevelTintBrush(row.ColourHex);
            // The tint brush has 0.08 opacity, so over the white background each level gets only a
            // faint wash of its colour.
            dc.DrawRectangle(tint, null, new Rect(0, y, totalWidth, rh));

            // Thin left accent stripe for instant level identification
            var stripe = GetLevelStripeBrush(row.ColourHex);
            // The stripe uses the same hue at 0.55 opacity and is 3 pixels wide at the left edge
            // of the row.
            dc.DrawRectangle(stripe, null, new Rect(0, y, 3, rh));
        }

        // ── Weekend shading ────────────────────────────────────────
        if (_timeScale.CurrentZoom == ZoomLevel.Day)
        {
            // Weekend columns are shaded only at Day zoom.
            DrawWeekendShading(dc, 0, totalHeight);
        }

        // ── Grid lines ─────────────────────────────────────────────
        foreach (var row in _layout.Rows)
        {
            // A line marks the top of each row, and the extra line after the loop closes the
            // bottom of the last row.
            dc.DrawLine(_gridLinePen, new Point(0, row.Y), new Point(totalWidth, row.Y));
        }
        dc.DrawLine(_gridLinePen, new Point(0, totalHeight), new Point(totalWidth, totalHeight));

        // ── Selection highlight ────────────────────────────────────
        if (_selectedRowIndex >= 0 && _selectedRowIndex < _layout.Rows.Count)
        {
            // The hover block below skips the selected row, so the selected row keeps only its
            // selection colour.
            var row = _layout.Rows[_selectedRowIndex];
            dc.DrawRectangle(_selectionBrush, null, new Rect(0, row.Y, totalWidth, row.Height));
        }

        // ── Hover highlight ────────────────────────────────────────
        if (_hoverRowIndex >= 0 && _hoverRowIndex != _selectedRowIndex
            && _hoverRowIndex < _layout.Rows.Count)
        {
            var row = _layout.Rows[_hoverRowIndex];
            dc.DrawRectangle(_hoverBrush, null, new Rect(0, row.Y, totalWidth, row.Height));
        }

        // ── Bars ───────────────────────────────────────────────────
        foreach (var row in _layout.Rows)
        {
            // A row whose Bar is null has nothing to draw in this pass.
            if (row.Bar == null) continue;
            // The header offset is 0 because this element draws only the row area.
            DrawBar(dc, row, 0);
        }

        // ── Today line ─────────────────────────────────────────────
        DrawTodayLine(dc, 0, totalHeight);
    }

    /// <summary>
    /// Summary is checked before milestone, so a bar with both flags set draws as a summary.
    /// </summary>
    private void DrawBar(DrawingContext dc, GanttRow row, double headerOffset)
    {
        var bar = row.Bar;
        double rowY = headerOffset + row.Y;

        if (bar.IsSummary)
        {
            DrawSummaryBar(dc, bar, rowY);
            return;
        }

        if (bar.IsMilestone)
        {
            DrawMilestone(dc, bar, rowY, row.ColourHex);
            return;
        }

        DrawStandardBar(dc, bar, rowY);
    }

    /// <summary>
    /// Bar geometry is fixed relative to the row top: the planned bar runs from rowY+10 to rowY+28,
    /// the actual bar from rowY+30 to rowY+36, and the due-date marker sits just above the planned
    /// bar.
    /// </summary>
    private void DrawStandardBar(DrawingContext dc, GanttBar bar, double rowY)
    {
        double barY = rowY + 10;
        double barHeight = 18;
        var brush = BrushFromHex(bar.ColourHex, 0.85);
        double cornerRadius = 2.0;

        // Draw planned bar (rounded rect) with a subtle gradient for depth
        var rect = CreateRoundedRectGeometry(
            new Rect(bar.X, barY, Math.Max(bar.Width, 2), barHeight), cornerRadius);
        dc.DrawGeometry(brush, null, rect);

        // Top gloss highlight (thin white strip at top for 3D effect)
        if (bar.Width > 4)
        {
            // The gloss is drawn only on bars wider than 4 pixels and covers the top 40% of the
            // height, which is 7.2 of the 18 pixels.
            var highlightRect = CreateRoundedRectGeometry(
                new Rect(bar.X + 1, barY, Math.Max(bar.Width - 2, 1), barHeight * 0.4), cornerRadius);
            dc.DrawGeometry(_barHighlightBrush, null, highlightRect);
        }

        // Border outline (subtle, 0.5 opacity of the same colour)
        var borderPen = new Pen(BrushFromHex(bar.ColourHex, 0.5), 0.5);
        borderPen.Freeze();
        // The same rounded geometry is stroked with a pen only, so the outline follows the corners
        // of the fill.
        dc.DrawGeometry(null, borderPen, rect);

        // Progress overlay
        if (bar.Progress > 0 && bar.Width > 0)
        {
            // Clamping keeps the overlay inside the bar. For example, X=100, Width=50 and
            // Progress=0.4 give a 20-pixel overlay from 100 to 120, while a Progress of 1.5 gives
            // the full 50 pixels.
            double progW = bar.Width * Math.Clamp(bar.Progress, 0, 1);
            var progRect = CreateRoundedRectGeometry(
                new Rect(bar.X, barY, progW, barHeight), cornerRadius);
            dc.DrawGeometry(_progressBrush, null, progRect);
        }

        // Actual bar (below, slightly offset)
        if (bar.HasActual)
        {
            double actY = barY + barHeight + 2;
            // The darkened brush is built from the colour's own alpha, so it does not take on the
            // 0.85 brush opacity of the planned bar and is drawn fully opaque.
            var actualBrush = DarkenBrush(brush, 0.3);
            dc.DrawRectangle(actualBrush, null, new Rect(bar.ActualX, actY, Math.Max(bar.ActualWidth, 2), 6));
        }

        // Due date marker (red triangle pointing up at bar position)
        if (bar.HasDueDate)
        {
            // The triangle's tip is at (DueDateX, barY-1), and its 8-pixel base lies 4 pixels
            // higher, so it sits just above the bar with its tip toward it.
            double triSize = 4;
            double triY = barY - 1;
            var geom = new StreamGeometry();
            using (var ctx = geom.Open())
            {
                // The figure is filled and closed, and its segments are not stroked, so the marker
                // is drawn by fill alone.
                ctx.BeginFigure(new Point(bar.DueDateX, triY), true, true);
                ctx.LineTo(new Point(bar.DueDateX - triSize, triY - triSize), false, false);
                ctx.LineTo(new Point(bar.DueDateX + triSize, triY - triSize), false, false);
            }
            geom.Freeze();
            dc.DrawGeometry(_dueDateBrush, null, geom);
        }

        // Label on bar (or after bar)
        if (!string.IsNullOrEmpty(bar.Label))
        {
            var ft = CreateFormattedText(bar.Label, 10, _textBrush, false);
            // The label starts 5 pixels past the bar's right end and is centred on the bar's
            // 18-pixel height.
            double textX = bar.X + bar.Width + 5;
            double textY = barY + (barHeight - ft.Height) / 2;

            // Background halo behind text for legibility when bar overlaps
            var halo = new Rect(textX - 1, textY, ft.Width + 2, ft.Height);
            // The halo is a white rectangle at 0.85 opacity, 1 pixel wider on each side than the
            // text, so the text stays readable over other bars or grid lines.
            dc.DrawRectangle(_labelHaloBrush, null, halo);
            dc.DrawText(ft, new Point(textX, textY));
        }
    }

    /// <summary>
    /// A summary is a 3-pixel line at rowY+19 from X to X+Width, with a downward triangle at each
    /// end and an optional semi-bold label after it.
    /// </summary>
    private void DrawSummaryBar(DrawingContext dc, GanttBar bar, double rowY)
    {
        double barY = rowY + 19;
        var brush = BrushFromHex(bar.ColourHex, 0.9);

        // Summary bar: horizontal line with triangles at ends
        var pen = new Pen(brush, 3.0);
        pen.Freeze();
        dc.DrawLine(pen, new Point(bar.X, barY), new Point(bar.X + bar.Width, barY));

        // Left triangle
        DrawSummaryTriangle(dc, brush, bar.X, barY);
        // Right triangle
        DrawSummaryTriangle(dc, brush, bar.X + bar.Width, barY);

        // ── Inline level label for summary rows ──────────────────────
        // Renders the bar's label to the right of the bar's end tip.
        if (!string.IsNullOrEmpty(bar.Label))
        {
            // Use a slightly more saturated colour than the bg-tint stripe so
            // the label reads clearly against the white canvas backdrop.
            var labelBrush = BrushFromHex(bar.ColourHex, 0.85);
            var ft = CreateFormattedText(bar.Label, 9.5, labelBrush, bold: true,
                                         maxWidth: 180);
            // The label starts 6 pixels past the right tip. CreateFormattedText caps it at 180
            // pixels on one line, trimmed with an ellipsis.
            double textX = bar.X + bar.Width + 6;
            // Centre vertically on the summary bar's horizontal line.
            double textY = barY - ft.Height / 2;
            dc.DrawText(ft, new Point(textX, textY));
        }
    }

    /// <summary>
    /// The triangle's 10-pixel base is centred on x along the line, and its tip points down, 6
    /// pixels below y.
    /// </summary>
    private void DrawSummaryTriangle(DrawingContext dc, Brush brush, double x, double y)
    {
        double size = 5;
        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            ctx.BeginFigure(new Point(x - size, y), true, true);
            ctx.LineTo(new Point(x + size, y), false, false);
            ctx.LineTo(new Point(x, y + size + 1), false, false);
        }
        geom.Freeze();
        dc.DrawGeometry(brush, null, geom);
    }

    /// <summary>
    /// The diamond is centred on (bar.X, rowY+19) and is 10 pixels across. It uses the row's colour
    /// rather than the bar's, and it ignores bar.Width.
    /// </summary>
    private void DrawMilestone(DrawingContext dc, GanttBar bar, double rowY, string colourHex)
    {
        double barY = rowY + 19;
        double dim = 5;
        var brush = BrushFromHex(colourHex, 1.0);

        // Diamond shape
        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            ctx.BeginFigure(new Point(bar.X, barY - dim), true, true);
            ctx.LineTo(new Point(bar.X + dim, barY), false, false);
            ctx.LineTo(new Point(bar.X, barY + dim), false, false);
            ctx.LineTo(new Point(bar.X - dim, barY), false, false);
        }
        geom.Freeze();

        dc.DrawGeometry(brush, null, geom);

        // Label
        if (!string.IsNullOrEmpty(bar.Label))
        {
            var ft = CreateFormattedText(bar.Label, 10, _textBrush, false);
            // The label starts 4 pixels past the diamond's right point and is centred vertically
            // on it.
            dc.DrawText(ft, new Point(bar.X + dim + 4, barY - (ft.Height / 2)));
        }
    }

    private void DrawTodayLine(DrawingContext dc, double headerOffset, double totalHeight)
    {
        if (_timeScale == null) return;
        // The line is skipped when today's X falls left of 0 or past the element's Width, which
        // means today is outside the charted range.
        double x = _timeScale.DateToX(DateTime.Today);

        if (x < 0 || x > Width) return;

        dc.DrawLine(_todayPen, new Point(x, 0), new Point(x, totalHeight));
    }

    /// <summary>
    /// Walks every day from the time scale's origin to one day past the date at the right edge, so
    /// a partly visible last day is included. Each Saturday and Sunday gets a column PixelsPerDay
    /// wide that starts at that day's X.
    /// </summary>
    private void DrawWeekendShading(DrawingContext dc, double headerOffset, double totalHeight)
    {
        if (_timeScale == null) return;

        var start = _timeScale.OriginDate.Date;
        var end = _timeScale.XToDate(Width).Date.AddDays(1);

        for (var d = start; d < end; d = d.AddDays(1))
        {
            if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday)
            {
                double x = _timeScale.DateToX(d);
                double w = _timeScale.PixelsPerDay;
                dc.DrawRectangle(_weekendBrush, null,
                    new Rect(x, headerOffset, w, totalHeight - headerOffset));
            }
        }
    }

    // ── Mouse interaction ──────────────────────────────────────────

    protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        if (_layout == null) return;

        // Only the Y position is hit-tested, so a click anywhere in a row selects it, even away
        // from its bar or on a row with no bar.
        var pt = e.GetPosition(this);
        int rowIdx = HitTestRow(pt.Y);
        if (rowIdx >= 0 && rowIdx < _layout.Rows.Count)
        {
            // The selection is stored as the row's list position, and the row's NodeId is then
            // passed to BarClicked listeners.
            _selectedRowIndex = rowIdx;
            InvalidateVisual();
            BarClicked?.Invoke(this, _layout.Rows[rowIdx].NodeId);
        }
    }

    /// <summary>
    /// The hover highlight follows the row under the pointer, while the tooltip events depend on
    /// the pointer being within the bar's horizontal range.
    /// </summary>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_layout == null) return;

        var pt = e.GetPosition(this);
        int rowIdx = HitTestRow(pt.Y);

        // Hover highlight
        if (rowIdx != _hoverRowIndex)
        {
            // The canvas repaints only when the hovered row changes, not on every mouse move.
            _hoverRowIndex = rowIdx;
            InvalidateVisual();
        }

        // Tooltip logic
        if (rowIdx >= 0 && rowIdx < _layout.Rows.Count)
        {
            var row = _layout.Rows[rowIdx];
            // Only the X position is checked here, because the row hit test has already matched Y.
            bool overBar = row.Bar != null && IsOverBar(pt.X, row.Bar);

            if (overBar)
            {
                // Data is built and BarHovered is raised only on first entry or on a move to
                // another row's bar.
                if (!_tooltipActive || _tooltipRowIndex != rowIdx)
                {
                    _tooltipRowIndex = rowIdx;
                    _tooltipActive = true;
                    var tooltipData = GanttTooltipData.FromRow(row);
                    BarHovered?.Invoke(this, tooltipData);
                }
                // Returning here skips the teardown below while the pointer stays over a bar.
                return; // Still hovering the same bar, tooltip already shown
            }
        }

        // Not hovering a bar — tear down tooltip
        if (_tooltipActive)
        {
            // Moving off the bar, even within the same row, ends the tooltip.
            _tooltipActive = false;
            _tooltipRowIndex = -1;
            BarHoverLeft?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        // Leaving the canvas clears the hover and any tooltip, but the selection stays.
        _hoverRowIndex = -1;
        InvalidateVisual();

        if (_tooltipActive)
        {
            _tooltipActive = false;
            _tooltipRowIndex = -1;
            BarHoverLeft?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (_timeScale == null || _layout == null) return;

        // Ctrl + Wheel: zoom in/out
        if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == 0)
            return;

        // Each notch scales the time scale by a factor of 1.3 in or out, depending on the sign of
        // Delta.
        if (e.Delta > 0)
            _timeScale.ZoomIn(1.3);
        else
            _timeScale.ZoomOut(1.3);

        // The layout's bar positions must be recomputed for the new scale before UpdateSize reads
        // the new width and the repaint draws the bars.
        _layout.RecalculatePixelPositions(_timeScale);
        UpdateSize();
        InvalidateVisual();

        ZoomChanged?.Invoke(this, EventArgs.Empty);

        // Marking the event handled keeps a zooming wheel turn from also scrolling a parent.
        e.Handled = true;
    }

    // ── Hit testing ────────────────────────────────────────────────

    private int HitTestRow(double y)
    {
        // Returns a list position, or -1 for points above the first row, below the last, or in a
        // gap between rows.
        if (y < 0 || _layout == null) return -1;
        // Rows list is ordered by RowIndex, so Y positions are monotonic —
        // binary search hits in O(log n) instead of O(n).
        var rows = _layout.Rows;
        // An empty list gives hi = -1, so the loop does not run and the result is -1.
        int lo = 0, hi = rows.Count - 1;
        while (lo <= hi)
        {
            // Each row covers [Y, Y+Height). For example, with rows at Y 0, 40 and 80, each 40
            // high, y=95 first tests mid=1 (95 ≥ 80, so lo=2), then mid=2, which contains it, and
            // returns 2; y=40 lands in row 1.
            int mid = (lo + hi) / 2;
            var row = rows[mid];
            if (y < row.Y) hi = mid - 1;
            else if (y >= row.Y + row.Height) lo = mid + 1;
            else return mid;
        }
        return -1;
    }

    /// <summary>
    /// Allows 4 pixels of slack on each side; a bar at X=100 with Width=50 counts from 96 to 154,
    /// and even a zero-width bar gets an 8-pixel target.
    /// </summary>
    private bool IsOverBar(double mouseX, GanttBar bar)
    {
        // Check if the horizontal position falls within the bar's X range
        return mouseX >= bar.X - 4 && mouseX <= bar.X + bar.Width + 4;
    }

    // ── Helpers ────────────────────────────────────────────────────

    private static FormattedText CreateFormattedText(
        string text, double size, Brush brush, bool bold, double maxWidth = 0)
    {
        // The bold variant is Segoe UI SemiBold. The pixels-per-dip scale is read from a new
        // DrawingVisual on each call.
        var ft = new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            bold
                ? new Typeface(_headerTypeface.FontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal)
                : _labelTypeface,
            size,
            brush,
            VisualTreeHelper.GetDpi(new DrawingVisual()).PixelsPerDip);

        // Cap the text width when a max width is specified so long labels
        // don't overflow into the next column.
        if (maxWidth > 0)
        {
            // A max width is applied only when maxWidth is positive; at the default of 0 the width
            // is unbounded. Long text is then kept to one line and ends in an ellipsis.
            ft.MaxTextWidth = maxWidth;
            ft.MaxLineCount = 1;
            ft.Trimming = TextTrimming.CharacterEllipsis;
        }
        return ft;
    }

    /// <summary>
    /// Returns a new frozen brush on every call. If parsing throws for any reason, it returns the
    /// shared gray brush at full opacity, and the requested opacity is ignored.
    /// </summary>
    private static Brush BrushFromHex(string hex, double opacity = 1.0)
    {
        try
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            brush.Opacity = opacity;
            brush.Freeze();
            return brush;
        }
        catch
        {
            return Brushes.Gray;
        }
    }

    /// <summary>
    /// Returns a cached low-opacity brush of the same hue, used for row background
    /// tinting so each hierarchy level reads as a distinct colour family.
    /// </summary>
    private static Brush GetLevelTintBrush(string hex)
    {
        // The first request for a hex string builds its 0.08-opacity brush, and later frames reuse
        // the cached brush.
        if (!_levelTintCache.TryGetValue(hex, out var brush))
        {
            brush = BrushFromHex(hex, 0.08);
            _levelTintCache[hex] = brush;
        }
        return brush;
    }

    /// <summary>
    /// Returns a cached strong-opacity brush of the same hue, used for the thin
    /// left accent stripe placed at the start of every row to mark its level.
    /// </summary>
    private static Brush GetLevelStripeBrush(string hex)
    {
        if (!_levelStripeCache.TryGetValue(hex, out var brush))
        {
            // The stripe cache works the same way as the tint cache, at 0.55 opacity.
            brush = BrushFromHex(hex, 0.55);
            _levelStripeCache[hex] = brush;
        }
        return brush;
    }

    /// <summary>
    /// Subtracts 255×amount from each channel, floors the result at 0 and truncates it to a byte.
    /// With amount 0.3, a channel of 200 becomes 123 and a channel of 50 becomes 0. Brushes that
    /// are not solid colours are returned unchanged.
    /// </summary>
    private static Brush DarkenBrush(Brush original, double amount)
    {
        if (original is SolidColorBrush scb)
        {
            var c = scb.Color;
            var darker = Color.FromArgb(
                c.A,
                (byte)Math.Max(0, c.R - (255 * amount)),
                (byte)Math.Max(0, c.G - (255 * amount)),
                (byte)Math.Max(0, c.B - (255 * amount)));
            var brush = new SolidColorBrush(darker);
            brush.Freeze();
            return brush;
        }
        return original;
    }

    /// <summary>
    /// Creates a StreamGeometry for a rounded rectangle.
    /// </summary>
    private static StreamGeometry CreateRoundedRectGeometry(Rect rect, double radius)
    {
        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            // The path starts just right of the top-left corner and goes clockwise, joining each
            // straight edge to the next with a quarter arc of the given radius.
            ctx.BeginFigure(new Point(rect.Left + radius, rect.Top), true, true);
            ctx.LineTo(new Point(rect.Right - radius, rect.Top), true, false);
            ctx.ArcTo(new Point(rect.Right, rect.Top + radius), new Size(radius, radius),
                0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Right, rect.Bottom - radius), true, false);
            ctx.ArcTo(new Point(rect.Right - radius, rect.Bottom), new Size(radius, radius),
                0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Left + radius, rect.Bottom), true, false);
            ctx.ArcTo(new Point(rect.Left, rect.Bottom - radius), new Size(radius, radius),
                0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Left, rect.Top + radius), true, false);
            ctx.ArcTo(new Point(rect.Left + radius, rect.Top), new Size(radius, radius),
                0, false, SweepDirection.Clockwise, true, false);
        }
        // The geometry is frozen so the drawing context can use it as an unchanging shared
        // resource.
        geom.Freeze();
        return geom;
    }
}
