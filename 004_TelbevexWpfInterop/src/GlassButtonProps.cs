/*
 * Attached properties let XAML give a glass button an icon kind and a size (Medium by default).
 * Only IconKind has a change callback: it copies the new kind into the host's Tag, where a
 * template can bind to it. ButtonSize is only stored.
 */
using System.Windows;
using Material.Icons;

namespace Telbevex.WpfInterop;

public static class GlassButtonProps
{
    /// <summary>
    /// The callback fires only on a change, so leaving the kind at its default never sets Tag.
    /// </summary>
    public static readonly DependencyProperty IconKindProperty =
        DependencyProperty.RegisterAttached("IconKind", typeof(MaterialIconKind), typeof(GlassButtonProps),
            new PropertyMetadata(default(MaterialIconKind), OnIconKindChanged));
    public static readonly DependencyProperty ButtonSizeProperty =
        DependencyProperty.RegisterAttached("ButtonSize", typeof(GlassButtonSize), typeof(GlassButtonProps),
            new PropertyMetadata(GlassButtonSize.Medium));

    public static MaterialIconKind GetIconKind(DependencyObject obj) =>
        (MaterialIconKind)obj.GetValue(IconKindProperty);

    public static void SetIconKind(DependencyObject obj, MaterialIconKind value) =>
        obj.SetValue(IconKindProperty, value);

    public static GlassButtonSize GetButtonSize(DependencyObject obj) =>
        (GlassButtonSize)obj.GetValue(ButtonSizeProperty);

    public static void SetButtonSize(DependencyObject obj, GlassButtonSize value) =>
        obj.SetValue(ButtonSizeProperty, value);

    private static void OnIconKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Overwrites any existing Tag; hosts that aren't a FrameworkElement keep the value but get
        // no Tag.
        if (d is FrameworkElement fe) fe.Tag = e.NewValue;
    }
}
