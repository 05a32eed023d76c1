using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telbevex.WpfInterop;

/// <summary>
/// Lets nested scrollers share the mouse wheel without the outer one
/// claiming it first.  Attach to an outer <see cref="ScrollViewer"/>
/// by setting NestedWheelScroll.IsEnabled to true; inner scrollers
/// keep their normal wheel behaviour.
///
/// How it works: the outer viewer handles <c>PreviewMouseWheel</c>
/// (the tunneling event, which fires TOP-DOWN through the tree).  For
/// each wheel event it walks up from the originating element; if any
/// scroller on that path can still move in the requested direction,
/// the event is left alone and that scroller handles it on its own
/// bubbling pass.  Only when the whole nested chain is at its edge
/// does the outer viewer claim the event and re-raise it as a
/// MouseWheel event from itself.
/// </summary>
public static class NestedWheelScroll
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(NestedWheelScroll),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject d) => (bool)d.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(DependencyObject d, bool value) => d.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv) return;
        // Detach first so toggling the property can't double-subscribe.
        sv.PreviewMouseWheel -= Outer_PreviewMouseWheel;
        // Only a true value re-subscribes, so false or a cleared value leaves the handler
        // detached.
        if (e.NewValue is bool on && on)
            sv.PreviewMouseWheel += Outer_PreviewMouseWheel;
    }

    private static void Outer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Already-handled events and zero deltas are ignored so the outer viewer never re-handles
        // or re-raises them.
        if (e.Handled || sender is not ScrollViewer outer || e.Delta == 0) return;
        // Wheel with any modifier key held is left alone.
        if (Keyboard.Modifiers != ModifierKeys.None) return;
        if (e.OriginalSource is not DependencyObject source) return;

        // Defer to a nested scroller that still has room in this
        // direction.  Its own bubbling handler runs after this preview
        // completes and scrolls it normally.
        if (InnerCanScroll(source, outer, e.Delta)) return;

        // Nested chain (if any) is at its edge — feed the event back so
        // it bubbles as a synthetic MouseWheel event from the OUTER
        // viewer (Source set to the outer to avoid re-entering our own
        // preview handler).  The outer viewer's own default wheel
        // handler then scrolls the page as usual.
        e.Handled = true;
        var synthetic = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = outer
        };
        // The re-raised event starts at the outer viewer, so scrollers nested inside it never see
        // this wheel step.
        outer.RaiseEvent(synthetic);
    }

    /// <summary>
    /// Is there any scroller between <paramref name="source"/> (inclusive)
    /// and <paramref name="outer"/> (exclusive) that still has room to
    /// scroll in the requested direction?
    /// </summary>
    private static bool InnerCanScroll(DependencyObject source, ScrollViewer outer, int delta)
    {
        // The walk stops at the outer viewer itself, so its own offset is never tested here.
        for (var node = source; node != null && !ReferenceEquals(node, outer); node = ParentOf(node))
        {
            if (node is not ScrollViewer sv) continue;
            // Only vertical offset is checked; a scroller that can move only horizontally does not
            // keep the event.
            if (CanMove(sv.VerticalOffset, sv.ScrollableHeight, delta)) return true;
        }
        return false;
    }

    /// <summary>
    /// Can a scroller at <paramref name="offset"/> with scrollable range
    /// <paramref name="scrollable"/> move in the wheel direction of
    /// <paramref name="delta"/> (positive = wheel up)?  Neutral-zone
    /// epsilon of 0.5 px absorbs float rounding at the edges.
    /// </summary>
    public static bool CanMove(double offset, double scrollable, int delta)
    {
        // A range of 0.5 px or less counts as not scrollable, so near-equal content and viewport
        // never capture the wheel.
        if (scrollable <= 0.5) return false;
        // Negative or zero delta means wheel down, which needs room below; e.g. offset 99.6 with
        // range 100 already counts as at the bottom.
        return delta <= 0 ? offset < scrollable - 0.5 : offset > 0.5;
    }

    /// <summary>
    /// Visual-tree climb first (accurate through item containers), then
    /// logical-tree fallback for content not yet materialised.
    /// </summary>
    private static DependencyObject ParentOf(DependencyObject node) =>
        node is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
            : node is ContentElement ce
                ? ContentOperations.GetParent(ce) ?? LogicalTreeHelper.GetParent(ce)
                : LogicalTreeHelper.GetParent(node);
}
