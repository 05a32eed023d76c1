using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop;

/// <summary>
/// Attached property that lets XAML name the resource key of a control's
/// foreground brush.  The brush is bound as a resource reference, so the
/// lookup runs against the control's own resource scope and follows any
/// override made there.
/// </summary>
public static class IconProps
{
    /// <summary>
    /// String resource key whose value should be applied as the host
    /// control's <see cref="Control.Foreground"/> via a resource
    /// reference.  When set, the attached handler does
    /// <c>SetResourceReference(Control.Foreground, key)</c>; when cleared,
    /// the local foreground value is removed.
    /// </summary>
    public static readonly DependencyProperty ForegroundKeyProperty =
        DependencyProperty.RegisterAttached(
            "ForegroundKey",
            typeof(string),
            typeof(IconProps),
            new PropertyMetadata(null, OnForegroundKeyChanged));

    public static string GetForegroundKey(DependencyObject d) =>
        (string)d.GetValue(ForegroundKeyProperty);

    public static void SetForegroundKey(DependencyObject d, string value) =>
        d.SetValue(ForegroundKeyProperty, value);

    private static void OnForegroundKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only controls carry a Foreground to bind.
        if (d is not Control ctrl) return;
        var key = e.NewValue as string;
        if (string.IsNullOrEmpty(key))
        {
            // Clearing removes any local value, letting styles or inherited values supply
            // Foreground again.
            ctrl.ClearValue(Control.ForegroundProperty);
            return;
        }
        ctrl.SetResourceReference(Control.ForegroundProperty, key);
    }
}
