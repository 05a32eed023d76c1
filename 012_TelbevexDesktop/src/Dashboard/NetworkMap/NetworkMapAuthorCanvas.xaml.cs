using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telbevex.Base.Business;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using Material.Icons.WPF;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Freeform node-graph authoring surface for a network map: drag <c>SelectorRef</c> nodes,
/// draw <c>Linker</c> edges between them, insert nodes or milestones from the context menu
/// and drop selections from the Pivot Trees panel.
/// Nodes/links are <see cref="Canvas"/> elements laid out directly — no external graph
/// library.
/// </summary>
public partial class NetworkMapAuthorCanvas : UserControl
{
    private const double NodeW = 172, NodeH = 56;
    private static readonly Brush Edge = new SolidColorBrush(Color.FromRgb(0x90, 0x9C, 0xA6));
    private static readonly Brush Sel  = new SolidColorBrush(Color.FromRgb(0x0E, 0x7C, 0x86));
    private static readonly Brush Ink  = new SolidColorBrush(Color.FromRgb(0x1A, 0x21, 0x27));
    private static readonly Brush Muted = new SolidColorBrush(Color.FromRgb(0x5B, 0x67, 0x70));
    private static readonly Brush Milestone = new SolidColorBrush(Color.FromRgb(0x2F, 0x6F, 0xBE));
    private static readonly Brush MilestoneStroke = new SolidColorBrush(Color.FromRgb(0x1E, 0x4E, 0x86));

    private NetworkMap_VM? _vm;

    // Move-node gesture.
    private SelectorRef_VM? _moving;
    private Point _moveGrab;

    // Link-draw gesture.
    private SelectorRef_VM? _connectFrom;
    private Line? _connectLine;

    public NetworkMapAuthorCanvas()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        canv.DragOver  += OnDragOver;
        canv.Drop      += OnDrop;
        canv.DragLeave += (_, _) => SetHover(null);
        canv.MouseMove      += OnCanvasMouseMove;
        canv.MouseLeftButtonUp += OnCanvasMouseUp;
        canv.MouseLeftButtonDown += OnCanvasBackgroundDown;
        // Grow the canvas to fill the viewport too, so empty space below/right
        // still hosts the right-click "Insert node here…" menu.
        scroller.SizeChanged += (_, _) => ApplyCanvasSize();
        // Right-click empty space → context menu (anchored where right-clicked).
        root.ContextMenu = BuildCanvasMenu();
        // Preview runs before the menu opens, so the insert position is recorded in time.
        root.PreviewMouseRightButtonDown += OnCanvasRightDown;
        // Delete removes the selected node or dependency.
        KeyDown += OnKeyDown;
        // Zoom — Ctrl+wheel — and space+drag to pan.
        KeyUp += OnKeyUp;
        canv.LayoutTransform = _zoom;
        scroller.PreviewMouseWheel += OnScrollerWheel;
        scroller.PreviewMouseLeftButtonDown += OnPanDown;
        scroller.PreviewMouseMove += OnPanMove;
        scroller.PreviewMouseLeftButtonUp += OnPanUp;
        // Take keyboard focus when the pointer enters so Delete works at once.
        MouseEnter += (_, _) => { if (!IsKeyboardFocusWithin) Focus(); };
    }

    // ----------------------------------------------------------------------
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_vm is not null) _vm.AuthoringChanged -= Render;
        _vm = DataContext as NetworkMap_VM;
        if (_vm is not null) _vm.AuthoringChanged += Render;
        Render();
    }
    /// <summary>
    /// Size the inner Canvas to fill its scroll viewport, so the whole pane
    /// area belongs to the canvas — empty space right/below the nodes hosts the
    /// right-click "insert" context menu.
    /// </summary>
    private void ApplyCanvasSize()
    {
        // Fill the whole viewport in content units: under the zoom transform the scroller's
        // viewport shows viewport/zoom content units, so the content area grows as you zoom
        // out rather than leaving a blank strip at the edges.
        double zoom = _zoom.ScaleX > 0 ? _zoom.ScaleX : 1d;
        // Viewport sizes are in screen units; dividing by zoom converts to content units, e.g. an
        // 800-wide viewport at 0.5 zoom needs a 1600-wide canvas.
        double fillW = (scroller?.ViewportWidth ?? 0d) / zoom;
        double fillH = (scroller?.ViewportHeight ?? 0d) / zoom;
        // The canvas is never smaller than the node extent computed by Render, so zooming in keeps
        // every node reachable by scrolling.
        canv.Width = Math.Max(_contentMaxX, fillW > 0 ? fillW : 0);
        canv.Height = Math.Max(_contentMaxY, fillH > 0 ? fillH : 0);
    }
    private double _contentMaxX = 1200;
    private double _contentMaxY = 800;

    // Each drawn node's border — used for hit testing and hover feedback.
    private readonly Dictionary<SelectorRef_VM, Border> _nodeEls = new();

    // ---- hover feedback while dragging a dependency link over a node -------
    private Border? _hoverEl;
    private Brush? _hoverPrevBorder;
    private Thickness _hoverPrevThk;
    private Brush? _hoverPrevBg;

    // ---- zoom + pan ----------------------------------------------------------
    private readonly ScaleTransform _zoom = new(1.0, 1.0);

    // ---- pan: hold Space and drag ------
    private bool _spaceDown;
    private bool _panning;
    private Point _panStart;
    private Vector _panOffsetStart;

    private void Render()
    {
        if (canv is null) return;
        canv.Children.Clear();
        _nodeEls.Clear();

        var map = _vm?.ActiveEditMap;
        var isEmpty = map is null || map.Nodes.Count == 0;
        hint.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
        // The hint shows for a null map too, but only a non-null map is drawn.
        if (map is null) return;

        // Nodes are positioned directly on the canvas (SetLeft/SetTop) — no
        // layout engine. The canvas can be taller/wider than the scroll viewport;
        // resize it to cover every node so nothing is clipped.
        double maxX = 1200, maxY = 800;
        foreach (var n in map.Nodes)
        {
            // Extent includes an 80-unit margin past the last node's far edge, with a floor of
            // 1200 × 800 even when nodes are few or absent.
            maxX = Math.Max(maxX, n.CanvasX + NodeW + 80);
            maxY = Math.Max(maxY, n.CanvasY + NodeH + 80);
        }
        _contentMaxX = maxX; _contentMaxY = maxY;
        ApplyCanvasSize();

        // Links are drawn before nodes so node borders and handles sit above the lines and win hit
        // testing.
        foreach (var l in map.Linkers) DrawLink(l);
        foreach (var n in map.Nodes) DrawNode(n, map.AccentHex);
    }

    private void DrawNode(SelectorRef_VM n, string accentHex)
    {
        if (n.IsGate) { DrawMilestoneNode(n); return; }
        string status = string.IsNullOrEmpty(n.StatusHex) ? accentHex : n.StatusHex!;

        // Activity-status accent on the left edge.
        var accent = new Border { Width = 5,
            CornerRadius = new CornerRadius(5, 0, 0, 5), Background = Brush(status) };
        var title = new TextBlock { Text = n.Title, FontWeight = FontWeights.SemiBold,
                                    FontSize = 12.5, Foreground = Ink,
                                    TextTrimming = TextTrimming.CharacterEllipsis };
        var sub = new TextBlock { Text = n.Subtitle, FontSize = 10.5, Foreground = Muted,
                                  TextTrimming = TextTrimming.CharacterEllipsis };
        var stack = new StackPanel { Margin = new Thickness(8, 6, 10, 6) };
        stack.Children.Add(title); stack.Children.Add(sub);

        var row = new DockPanel();
        DockPanel.SetDock(accent, Dock.Left);
        row.Children.Add(accent); row.Children.Add(stack);

        bool sel = ReferenceEquals(n, _vm?.SelectedNode);
        var body = new Border
        {
            Width = NodeW, MinHeight = NodeH,
            Background = Brushes.White,
            BorderBrush = sel ? Sel : Brush("#C7D2D6"),
            BorderThickness = new Thickness(sel ? 2.4 : 1.4),
            CornerRadius = new CornerRadius(7),
            Child = row,
            Cursor = Cursors.SizeAll,
            ToolTip = $"{n.Title}\n{n.Subtitle}\nClick to edit · drag to move · drag the ● handle to connect"
        };

        body.MouseLeftButtonDown += (_, e) => BeginMove(n, e);
        body.ContextMenu = BuildNodeMenu(n);

        Canvas.SetLeft(body, n.CanvasX);
        Canvas.SetTop(body, n.CanvasY);
        canv.Children.Add(body);
        _nodeEls[n] = body;

        // Connect handle on the right edge.
        AddConnectHandle(n);

        // Weight factor — badge in the node's bottom-right corner.
        if (_vm?.ActiveEditMap?.ShowWeightFactors ?? false)
        {
            var flag = new Border
            {
                Background = Brush("#EEF4F5"), BorderBrush = Brush("#BBD3D6"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4), Padding = new Thickness(4, 0, 5, 1),
                ToolTip = "Weight factor (0.0–1.0) — edit it in the Properties panel",
                Child = new TextBlock { Text = $"◇ {n.WeightFactor:0.##}", FontSize = 9.5,
                                        FontWeight = FontWeights.SemiBold, Foreground = Ink }
            };
            Canvas.SetTop(flag, n.CanvasY + NodeH - 19);
            canv.Children.Add(flag);
            // ActualWidth is zero until the badge has been measured, so its right-aligned position
            // is set once it has loaded.
            flag.Loaded += (_, _) => Canvas.SetLeft(flag, n.CanvasX + NodeW - flag.ActualWidth - 6);
        }
    }

    /// <summary>
    /// Draws a milestone — a zero-duration checkpoint. The hit area is a transparent
    /// node-sized border; the diamond and its label are drawn on top without hit testing.
    /// </summary>
    private void DrawMilestoneNode(SelectorRef_VM n)
    {
        bool sel = ReferenceEquals(n, _vm?.SelectedNode);
        const double half = 17;
        double ancX = n.CanvasX + half + 4;     // the ◆'s centre
        double midY = n.CanvasY + NodeH / 2.0;

        var body = new Border
        {
            Width = NodeW, MinHeight = NodeH,
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(7),
            Cursor = Cursors.SizeAll,
            ToolTip = $"◆ {n.Title}\nMilestone — a zero-duration checkpoint\nClick to edit · drag to move · drag the ● handle to connect",
            ContextMenu = BuildNodeMenu(n)
        };
        body.MouseLeftButtonDown += (_, e) => BeginMove(n, e);
        Canvas.SetLeft(body, n.CanvasX);
        Canvas.SetTop(body, n.CanvasY);
        canv.Children.Add(body);
        _nodeEls[n] = body;

        var diamond = new Polygon
        {
            Points = new PointCollection
            {
                new Point(ancX            , midY - half),
                new Point(ancX + half     , midY),
                new Point(ancX            , midY + half),
                new Point(ancX - half     , midY)
            },
            Fill = Milestone,
            Stroke = sel ? Sel : MilestoneStroke,
            StrokeThickness = sel ? 2.8 : 1.4,
            IsHitTestVisible = false
        };
        canv.Children.Add(diamond);

        var title = new TextBlock
        {
            Text = n.Title, FontWeight = FontWeights.SemiBold, FontSize = 12.5, Foreground = Ink,
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 122, IsHitTestVisible = false
        };
        Canvas.SetLeft(title, n.CanvasX + half * 2 + 12);
        Canvas.SetTop(title, midY - 9);
        canv.Children.Add(title);

        AddConnectHandle(n);
    }

    // ---- right-click insert -------------------------------------------------

    /// <summary>Where the cursor was when right-clicking the canvas — used when the menu inserts.</summary>
    private Point _insertAt;

    private void OnCanvasRightDown(object sender, MouseButtonEventArgs e)
        => _insertAt = e.GetPosition(canv);

    private ContextMenu BuildCanvasMenu()
    {
        var menu = new ContextMenu();
        var node = new MenuItem
        {
            Header = "Insert node here…"
        };
        node.Click += (_, _) => InsertNodeAt(_insertAt, milestone: false);
        menu.Items.Add(node);

        var ms = new MenuItem
        {
            Header = "Insert milestone here…"
        };
        ms.Click += (_, _) => InsertNodeAt(_insertAt, milestone: true);
        menu.Items.Add(ms);

        return menu;
    }

    /// <summary>Inserts a node or milestone at the clicked position and drops straight into name editing.</summary>
    private void InsertNodeAt(Point p, bool milestone)
    {
        if (_vm is null) return;
        // No map yet? Start one.
        if (_vm.ActiveEditMap is null) _vm.NewMap(null);
        // The clicked point becomes the node centre, clamped so the new node never starts left of
        // or above zero.
        double x = Math.Max(0, p.X - NodeW / 2), y = Math.Max(0, p.Y - NodeH / 2);
        var node = _vm.AddInsertedNode(milestone ? "New milestone" : "New node", milestone, x, y);
        if (node is not null) BeginInlineRename(node, isNew: true);
    }

    /// <summary>Edits an inserted node's name right on the canvas — nothing to hunt in the Properties panel.</summary>
    private void BeginInlineRename(SelectorRef_VM node, bool isNew)
    {
        var editor = new TextBox
        {
            Text = node.Title, FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = Ink,
            Width = node.IsGate ? Math.Max(60, NodeW - 50) : NodeW - 24,
            Padding = new Thickness(2, 1, 2, 1), BorderBrush = Sel, BorderThickness = new Thickness(1.4)
        };
        // For a milestone the title sits right of its ◆.
        double left = node.IsGate ? node.CanvasX + 34 + 12 : node.CanvasX + 6 + 7;
        double top = node.IsGate ? node.CanvasY + NodeH / 2.0 - 11 : node.CanvasY + 7;
        Canvas.SetLeft(editor, left);
        Canvas.SetTop(editor, top);
        Panel.SetZIndex(editor, 1000);
        canv.Children.Add(editor);

        // Focus is taken after load because a control not yet in the visual tree cannot receive
        // keyboard focus.
        editor.Loaded += (_, _) => { editor.Focus(); editor.SelectAll(); };
        bool done = false;
        // Enter, Escape and the focus loss caused by removing the editor can all arrive; the done
        // flag makes only the first one count.
        void Commit(bool keep)
        {
            if (done) return;
            done = true;
            // Removing the focused editor raises LostKeyboardFocus, which re-enters Commit and is
            // ignored by the flag.
            canv.Children.Remove(editor);
            if (keep)
            {
                string name = editor.Text.Trim();
                // An empty or whitespace-only name keeps the existing title.
                if (!string.IsNullOrEmpty(name)) node.Title = name;
                _vm?.OnNodeEdited();
            }
            else if (isNew)
            {
                // Abandoned: take the just-inserted node back out.
                _vm?.SelectNode(node);
                _vm?.RemoveSelectedNode();
            }
            Render();
            Focus();
        }
        editor.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { e.Handled = true; Commit(keep: true); }
            else if (e.Key == Key.Escape) { e.Handled = true; Commit(keep: false); }
        };
        editor.LostKeyboardFocus += (_, _) => Commit(keep: true);
    }

    private ContextMenu BuildNodeMenu(SelectorRef_VM n)
    {
        // A box counts as scoped if it has pending scopes or any positive saved scope id.
        bool hasScope = n.PendingScopes.Count > 0 || n.SavedScopeIds.Any(id => id > 0);
        var menu = new ContextMenu();

        var spreadsheet = new MenuItem
        {
            Header = "Open Spreadsheet",
            Icon = new MaterialIcon
            {
                Kind = (MaterialIconKind)3590,
                Foreground = IconBrushKeys.ResolveKey("Accent"),
                Width = 20, Height = 20
            },
            IsEnabled = hasScope,
            ToolTip = hasScope
                ? null
                : "Drop this box from the Pivot Trees panel to give it a selection first."
        };
        spreadsheet.Click += async (_, _) => { if (_vm is not null) await _vm.OpenScopeSpreadsheetAsync(n); };
        menu.Items.Add(spreadsheet);

        // Activity details are enabled only for an unscoped box with no source object that has a
        // positive member id.
        int activityId = hasScope ? 0 : n.SourceObjId > 0 ? 0 : n.MemberIds.FirstOrDefault(id => id > 0);
        var openActivity = new MenuItem
        {
            Header = "Open Activity Details",
            IsEnabled = activityId > 0,
            ToolTip = activityId > 0
                ? null
                : "This box isn't bound to a single activity by id."
        };
        openActivity.Click += (_, _) =>
        {
            // The click handler looks the id up again, so it reflects members at click time rather
            // than when the menu was built.
            int id = n.MemberIds.FirstOrDefault(m => m > 0);
            if (id > 0) Telbevex.Desktop.AppWorkflows.OpenActivityDetails.Go(id);
        };
        menu.Items.Add(openActivity);

        var ms = new MenuItem
        {
            Header = "Milestone (◆)",
            IsCheckable = true,
            IsChecked = n.IsGate,
            ToolTip = "Mark this node as a milestone — a zero-duration checkpoint drawn as a ◆ diamond."
        };
        // The node is re-rendered because milestones and activities use different drawings.
        ms.Click += (_, _) => { n.IsGate = ms.IsChecked; Render(); };
        menu.Items.Add(new Separator());
        menu.Items.Add(ms);
        return menu;
    }

    private void AddConnectHandle(SelectorRef_VM n)
    {
        var knob = new Ellipse
        {
            Width = 14, Height = 14, Fill = Sel,
            Stroke = Brushes.White, StrokeThickness = 2,
            Cursor = Cursors.Cross,
            ToolTip = "Drag onto another node to create a Linker"
        };
        Canvas.SetLeft(knob, n.CanvasX + NodeW - 7);
        Canvas.SetTop(knob, n.CanvasY + NodeH / 2.0 - 7);
        knob.MouseLeftButtonDown += (_, e) => BeginConnect(n, e);
        canv.Children.Add(knob);
    }

    private void DrawLink(Linker_VM link)
    {
        // A link missing either end is skipped rather than drawn.
        if (link.Source is null || link.Target is null) return;
        // Attach on each node's right-middle; arrow points at the target.
        double x1 = link.Source.CanvasX + NodeW;
        double y1 = link.Source.CanvasY + NodeH / 2.0;
        double x2 = link.Target.CanvasX;
        double y2 = link.Target.CanvasY + NodeH / 2.0;
        bool sel = link.IsSelected;
        var brush = sel ? Sel : Edge;
        double thick = sel ? 2.6 : 1.6;

        var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                              Stroke = brush, StrokeThickness = thick };
        // Click the line to select its dependency → highlight + editable in Properties.
        line.Tag = link;
        line.Cursor = Cursors.Hand;
        line.MouseLeftButtonDown += (_, e) =>
        {
            // Handled keeps the click from reaching the canvas background handler, which would
            // clear the selection.
            _vm?.SelectLinker(link); Render(); e.Handled = true;
        };
        canv.Children.Add(line);

        var head = ArrowHead(x1, y1, x2, y2, brush);
        canv.Children.Add(head);

        var lbl = new Border
        {
            Background = Brushes.White, BorderBrush = brush,
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            ToolTip = $"{PatternLong(link.Pattern)}\n{NetworkMapDisplay.Label(link.Edge)}{LagSuffix(link.LagDays, " · ", "lag")}\nClick to edit this dependency",
            Child = new TextBlock { Text = EdgeShort(link.Edge) + LagSuffix(link.LagDays, " ", "d"),
                                    FontSize = 9.5, Foreground = Muted }
        };
        lbl.MouseLeftButtonDown += (_, e) =>
        {
            _vm?.SelectLinker(link); Render(); e.Handled = true;
        };
        canv.Children.Add(lbl);

        // Centering the label also needs its measured width, so placement waits for Loaded.
        lbl.Loaded += (_, _) =>
        {
            Canvas.SetLeft(lbl, (x1 + x2) / 2 - lbl.ActualWidth / 2);
            Canvas.SetTop(lbl, (y1 + y2) / 2 - 10);
        };
    }

    private static string EdgeShort(EdgeKind k) => k switch
    {
        EdgeKind.FS  => "Finish→Start",
        EdgeKind.SS   => "Start→Start",
        EdgeKind.FF => "Finish→Finish",
        EdgeKind.SF  => "Start→Finish",
        _ => k.ToString()
    };

    private static string PatternLong(LinkPattern p) => NetworkMapDisplay.Label(p);

    /// <summary>"+12d"/"-3d" when a lag is set, else "" — for edge labels & tooltips.</summary>
    private static string LagSuffix(int lag, string sep, string unit)
        => lag == 0 ? "" : $"{sep}{(lag > 0 ? "+" : "")}{lag}{unit}";

    // -----------------------------------------------------------------------
    // Move / connect gestures
    // -----------------------------------------------------------------------
    private void BeginMove(SelectorRef_VM n, MouseButtonEventArgs e)
    {
        _vm?.SelectNode(n);     // clicking a node selects it → editable in Properties
        _moving = n;
        var p = e.GetPosition(canv);
        _moveGrab = new Point(p.X - n.CanvasX, p.Y - n.CanvasY);
        // Capture goes to the canvas rather than the node border because Render discards that
        // border on the next move.
        canv.CaptureMouse();
        e.Handled = true;
        // The re-render draws the selection highlight; the border that received this click is
        // replaced.
        Render();
    }

    private void BeginConnect(SelectorRef_VM n, MouseButtonEventArgs e)
    {
        _connectFrom = n;
        double x1 = n.CanvasX + NodeW, y1 = n.CanvasY + NodeH / 2.0;
        _connectLine = new Line { X1 = x1, Y1 = y1, X2 = x1, Y2 = y1,
                                  Stroke = Sel, StrokeThickness = 2,
                                  StrokeDashArray = new DoubleCollection { 4, 2 } };
        canv.Children.Add(_connectLine);
        canv.CaptureMouse();
        e.Handled = true;
    }

    private void OnCanvasMouseMove(object sender, MouseEventArgs e)
    {
        var p = e.GetPosition(canv);
        if (_moving is not null)
        {
            // Nodes may be dragged partly off the top/left edge but keep 24 units of width and 20
            // of height on canvas so they can still be grabbed.
            _moving.CanvasX = Math.Max(-(NodeW - 24), p.X - _moveGrab.X);
            _moving.CanvasY = Math.Max(-(NodeH - 20), p.Y - _moveGrab.Y);
            // Render rebuilds every element, so the captured canvas, not the node border, must
            // keep receiving the moves.
            Render();
        }
        else if (_connectLine is not null)
        {
            _connectLine.X2 = p.X; _connectLine.Y2 = p.Y;
            SetHover(NodeAt(p, _connectFrom));
        }
    }

    /// <summary>Flags <paramref name="target"/> as the node the dragged link will land on.</summary>
    private void SetHover(SelectorRef_VM? target)
    {
        Border? el = target is not null && _nodeEls.TryGetValue(target, out var b) ? b : null;
        // Returning early when the hovered element is unchanged keeps the saved original look from
        // being overwritten by the highlight.
        if (ReferenceEquals(el, _hoverEl)) return;
        if (_hoverEl is not null)
        {
            _hoverEl.BorderBrush = _hoverPrevBorder;
            _hoverEl.BorderThickness = _hoverPrevThk;
            _hoverEl.Background = _hoverPrevBg;
        }
        _hoverEl = el;
        if (_hoverEl is not null)
        {
            // The original border and background are stored so the highlight can be undone
            // exactly, including the thicker border of a selected node.
            _hoverPrevBorder = _hoverEl.BorderBrush;
            _hoverPrevThk = _hoverEl.BorderThickness;
            _hoverPrevBg = _hoverEl.Background;
            _hoverEl.BorderBrush = Sel;
            _hoverEl.BorderThickness = new Thickness(2.8);
            _hoverEl.Background = Brush("#E4F4F5");
        }
    }

    private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
    {
        var p = e.GetPosition(canv);

        if (_moving is not null)
        {
            _moving = null;
            canv.ReleaseMouseCapture();
            // Positions are normalized only once the drag ends, since the move loop re-renders
            // every mouse move.
            _vm?.NormalizeNodePositions(40);
            return;
        }

        if (_connectFrom is not null)
        {
            var target = NodeAt(p, _connectFrom);
            SetHover(null);
            // SetHover(null) already clears this; it is reset again so a later hover never
            // restores styles onto a discarded element.
            _hoverEl = null;
            if (_connectLine is not null)
            {
                canv.Children.Remove(_connectLine);
                _connectLine = null;
            }
            canv.ReleaseMouseCapture();
            var from = _connectFrom;
            _connectFrom = null;
            if (target is not null)
            {
                // A target is only found when the drag ends over a node other than the source,
                // since NodeAt skips the source.
                _vm!.CreateLinker(from, target);
                Render();
                // Hand keyboard focus to the canvas so Delete removes the new
                // Linker instead of whatever widget the drag passed over.
                Focus();
            }
        }
    }

    private void OnCanvasBackgroundDown(object sender, MouseButtonEventArgs e)
    {
        // Click on empty canvas (not a node/link/knob) clears the selection.
        if (ReferenceEquals(e.OriginalSource, canv))
        {
            _vm?.ClearSelection();
            Render();
            Focus();    // so Delete works right away
        }
    }

    /// <summary>
    /// Hit testing uses the node rectangle from its model position and the fixed NodeW × NodeH, not
    /// the drawn element, so a milestone's whole transparent box counts.
    /// </summary>
    private SelectorRef_VM? NodeAt(Point p, SelectorRef_VM? except)
    {
        // Border nodes (drawn as children of canv).
        foreach (var kv in _nodeEls)
        {
            var n = kv.Key;
            // Passing the link source as except prevents a link from a node to itself.
            if (ReferenceEquals(n, except)) continue;
            if (p.X >= n.CanvasX && p.X <= n.CanvasX + NodeW
                && p.Y >= n.CanvasY && p.Y <= n.CanvasY + NodeH)
                return n;
        }
        return null;
    }

    // ---- keyboard: Delete removes the selection -------------------------------
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Space is marked handled so focused controls don't act on it while it is held for
        // panning.
        if (e.Key == Key.Space && e.OriginalSource is not TextBox)
        {
            if (!_spaceDown) { _spaceDown = true; if (!_panning) Cursor = Cursors.Hand; }
            e.Handled = true;
        }
        else if (e.Key == Key.Delete)
        {
            // A selected link takes priority over a selected node on Delete.
            if (_vm?.SelectedLinker is not null)
            {
                _vm.RemoveSelectedLinker();
                Render();
                e.Handled = true;
            }
            else if (_vm?.SelectedNode is not null)
            {
                _vm.RemoveSelectedNode();
                Render();
                e.Handled = true;
            }
        }
    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space) return;
        _spaceDown = false;
        if (!_panning) Cursor = Cursors.Arrow;
        e.Handled = true;
    }

    // ---- pan: Space+drag -----------------------------
    private void OnPanDown(object sender, MouseButtonEventArgs e)
    {
        // Panning only starts while Space is held; otherwise the click passes through to nodes and
        // links.
        if (!_spaceDown) return;
        _panning = true;
        _panStart = e.GetPosition(scroller);
        _panOffsetStart = new Vector(scroller.HorizontalOffset, scroller.VerticalOffset);
        scroller.CaptureMouse();
        Cursor = Cursors.ScrollAll;
        e.Handled = true;
    }

    private void OnPanMove(object sender, MouseEventArgs e)
    {
        if (!_panning) return;
        var d = e.GetPosition(scroller) - _panStart;
        // Dragging right moves the offset left, so content follows the pointer.
        scroller.ScrollToHorizontalOffset(_panOffsetStart.X - d.X);
        scroller.ScrollToVerticalOffset(_panOffsetStart.Y - d.Y);
        e.Handled = true;
    }

    private void OnPanUp(object sender, MouseButtonEventArgs e)
    {
        if (!_panning) return;
        _panning = false;
        scroller.ReleaseMouseCapture();
        Cursor = _spaceDown ? Cursors.Hand : Cursors.Arrow;
        e.Handled = true;
    }

    // ---- zoom: Ctrl+wheel, anchored at the cursor -------
    /// <summary>
    /// Ctrl+wheel zooms in/out, anchored at the cursor (the content point under
    /// the pointer stays put). Clamped 25%..300%.
    /// </summary>
    private void OnScrollerWheel(object sender, MouseWheelEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
        e.Handled = true;

        var mouseInScroller = e.GetPosition(scroller);
        var mouseInCanvas = e.GetPosition(canv);
        double factor = e.Delta > 0 ? 1.1 : 1.0 / 1.1;
        // Each notch scales by 1.1 (or 1/1.1) and the result is clamped to 0.25..3.0; e.g. 2.9 ×
        // 1.1 = 3.19 clamps to 3.0, and at the limit the change is under 1e-6 so nothing is
        // re-laid out.
        double newZoom = Math.Clamp(_zoom.ScaleX * factor, 0.25, 3.0);
        if (Math.Abs(newZoom - _zoom.ScaleX) < 1e-6) return;

        _zoom.ScaleX = _zoom.ScaleY = newZoom;
        ApplyCanvasSize();       // recompute fill-sized canvas for the new viewport/zoom ratio
        // Layout must be updated before scrolling so the extent reflects the new scale; otherwise
        // the offsets below are clamped against the old extent.
        scroller.UpdateLayout();

        // Re-anchor so the node under the cursor doesn't drift.
        scroller.ScrollToHorizontalOffset(mouseInCanvas.X * newZoom - mouseInScroller.X);
        scroller.ScrollToVerticalOffset(mouseInCanvas.Y * newZoom - mouseInScroller.Y);
    }

    // ---- drop: create a node from a Pivot Trees drag, or append to an existing node -------
    private void OnDragOver(object sender, DragEventArgs e)
    {
        // Both the rich selector payload and the legacy plain id list drop in here;
        // hovering a node shows where the drop will land.
        bool drag = e.Data.GetDataPresent("Telbevex.NetworkMap.PivotSelectors")
                    || e.Data.GetDataPresent("WBS_ActivityIds");
        e.Effects = drag ? DragDropEffects.Copy : DragDropEffects.None;
        SetHover(drag ? NodeAt(e.GetPosition(canv), null) : null);
        e.Handled = true;
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        SetHover(null);

        // Dropped ON an existing node → add to that node (member or saved scope),
        // no new node created.
        var targetNode = NodeAt(e.GetPosition(canv), null);
        // A drop onto a node only appends when the view-model accepts the data; otherwise it falls
        // through and may create a new node.
        if (targetNode is not null && _vm is not null
            && _vm.AppendDropToNode(targetNode, e.Data))
        {
            _vm.SelectNode(targetNode);
            Render();
            Focus();
            e.Handled = true;
            return;
        }

        if (!e.Data.GetDataPresent("Telbevex.NetworkMap.PivotSelectors")) return;
        var raw = e.Data.GetData("Telbevex.NetworkMap.PivotSelectors") as string;
        if (string.IsNullOrWhiteSpace(raw)) return;
        var items = new List<(string Name, int SourceObjId)>();
        foreach (var line in raw.Split('\n'))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            var parts = line.Split('\t');
            // Each line is name, tab, optional source id; a missing or unparsable id becomes 0.
            items.Add((parts[0].Trim(), parts.Length > 1 && int.TryParse(parts[1], out var id) ? id : 0));
        }
        if (items.Count == 0) return;
        var p = e.GetPosition(canv);
        double x = Math.Max(0, p.X - NodeW / 2), y = Math.Max(0, p.Y - NodeH / 2);
        var scopes = e.Data.GetDataPresent("Telbevex.NetworkMap.PivotScopeList")
            ? e.Data.GetData("Telbevex.NetworkMap.PivotScopeList") as List<SavedScope>
            : null;
        // Per-item scopes are used only when there is exactly one per dropped line; otherwise all
        // items share one optional scope.
        if (scopes is not null && scopes.Count == items.Count)
            _vm?.AddDroppedSelectorsIndividually(items, scopes, x, y);
        else
        {
            var scope = e.Data.GetDataPresent("Telbevex.NetworkMap.PivotScope")
                ? e.Data.GetData("Telbevex.NetworkMap.PivotScope") as SavedScope
                : null;
            _vm?.AddDroppedSelector(items, x, y, scope);
        }
        Render();
        e.Handled = true;
    }

    // -----------------------------------------------------------------------
    // Helpers
    // -----------------------------------------------------------------------
    private static Brush Brush(string hex)
    {
        // Unparsable colour strings fall back to gray instead of throwing while drawing.
        try { return (Brush)new BrushConverter().ConvertFromString(hex)!; }
        catch { return Brushes.Gray; }
    }

    private static Polygon ArrowHead(double x1, double y1, double x2, double y2, Brush fill)
    {
        double dx = x2 - x1, dy = y2 - y1;
        double len = Math.Sqrt(dx * dx + dy * dy);
        // Coincident endpoints would divide by zero, so a length of 1 is used to keep the
        // arrowhead finite.
        if (len < 0.001) len = 1;
        double ux = dx / len, uy = dy / len;
        const double size = 8, half = 4;
        var tip = new Point(x2, y2);
        // The base points lie 8 units back along the line and 4 units to each side along its
        // perpendicular (uy, −ux).
        var a = new Point(x2 - size * ux + half * uy, y2 - size * uy - half * ux);
        var b = new Point(x2 - size * ux - half * uy, y2 - size * uy + half * ux);
        return new Polygon { Points = new PointCollection { tip, a, b }, Fill = fill };
    }
}
