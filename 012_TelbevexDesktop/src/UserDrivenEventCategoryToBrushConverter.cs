/*
 * Turns a user-event category into a brush from its `IconCatalog` style. It looks first for a
 * themed resource under the style's brush key, then builds a brush from a fixed colour, and
 * otherwise returns the "Accent" fallback.
 */
using System.Globalization;
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.Icons;

namespace Telbevex.Desktop
{

    public class UserDrivenEventCategoryToBrushConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the bound value is not a `UserDrivenEvent.Category`.
            IconStyle style = IconCatalog.ForUserEventCategory((UserDrivenEvent.Category)value);
            if (style.BrushKey != null && Application.Current.TryFindResource(style.BrushKey) is Brush themed) return themed;
            if (style.Colour.HasValue)
            {
                SolidColorBrush bespoke = new SolidColorBrush(style.Colour.Value);
                // Freezing makes the brush read-only, which lets WPF share it cheaply.
                bespoke.Freeze();
                return bespoke;
            }
            return IconBrushKeys.ResolveKey("Accent");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
