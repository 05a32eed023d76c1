/*
 * Defines two attached properties for styling glass buttons: an icon kind, whose changes are also
 * copied into the element's Tag, and a size that defaults to Medium.
 */
using Material.Icons;
using System.Windows;

namespace Telbevex.WpfInterop
{
    public static class GlassButtonProps
    {
        public static readonly DependencyProperty IconKindProperty =
            DependencyProperty.RegisterAttached(
                "IconKind",
                typeof(MaterialIconKind),
                typeof(GlassButtonProps),
                new PropertyMetadata(default(MaterialIconKind), OnIconKindChanged));

        public static MaterialIconKind GetIconKind(DependencyObject obj) =>
            (MaterialIconKind)obj.GetValue(IconKindProperty);

        public static void SetIconKind(DependencyObject obj, MaterialIconKind value) =>
            obj.SetValue(IconKindProperty, value);

        /// <summary>
        /// This property has no change callback, so ButtonSize only takes effect where something
        /// reads it.
        /// </summary>
        public static readonly DependencyProperty ButtonSizeProperty =
            DependencyProperty.RegisterAttached(
                "ButtonSize",
                typeof(GlassButtonSize),
                typeof(GlassButtonProps),
                new PropertyMetadata(GlassButtonSize.Medium));

        public static GlassButtonSize GetButtonSize(DependencyObject obj) =>
            (GlassButtonSize)obj.GetValue(ButtonSizeProperty);

        public static void SetButtonSize(DependencyObject obj, GlassButtonSize value) =>
            obj.SetValue(ButtonSizeProperty, value);

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting IconKind to the enum's
        /// default on a fresh element leaves Tag untouched; elements that are not FrameworkElements
        /// are ignored.
        /// </summary>
        private static void OnIconKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
                fe.Tag = e.NewValue;
        }
    }
}
