/*
 * Gives the icon kind for a user-event category from the same `IconCatalog` style the brush
 * converter uses, so icon and colour come from one entry.
 */
using System.Globalization;
using System;
using System.Windows.Data;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.Icons;

namespace Telbevex.Desktop
{

    public class UserDrivenEventCategoryToKindConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IconCatalog.ForUserEventCategory((UserDrivenEvent.Category)value).Kind;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
